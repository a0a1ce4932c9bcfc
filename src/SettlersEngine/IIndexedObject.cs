/*
 * Contract for an object that carries a readable and writable integer index.
 */
using System;

namespace SettlersEngine
{
    public interface IIndexedObject
    {
        int Index
        {
            get;
            set;
        }
    }
}
