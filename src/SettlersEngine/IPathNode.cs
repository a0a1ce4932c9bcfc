using UnityEngine;

namespace SettlersEngine
{
    /// <summary>
    /// Interface to determine whether or not the search algorithm can 
    /// find a path through this node/tile
    /// </summary>
    public interface IPathNode<TUserContext>
    {
        bool IsWalkable(TUserContext inContext);
    }
}
