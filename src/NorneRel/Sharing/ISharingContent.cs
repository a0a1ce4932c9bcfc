/*
 * Shares text with an optional url that defaults to an empty string.
 */
using UnityEngine;

namespace NorneRel.Sharing
{
    public interface ISharingContent
    {
        void Share(string text, string url = "");
    }

}
