using System;
using UnityEngine;

namespace NorneRel.Social
{
    public interface ISocialData
    {
        /// <summary>
        /// Fires when the data retrieving process is completed
        /// </summary>
        event System.Action InitComplete;

        /// <summary>
        /// Fires when the data retrieving process is failed
        /// </summary>
        event System.Action InitFailed;

        string SocialID
        {
            get;
        }

        string SocialName
        {
            get;
        }

        string AccessToken
        {
            get;
        }


        Texture2D ProfilePic
        {
            get;
        }

        void Init();
    }
}
