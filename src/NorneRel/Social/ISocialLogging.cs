/*
 * Contract for social login and logout, with an IsLogin flag and login completion and failure
 * events.
 */
using System;
using UnityEngine;

namespace NorneRel.Social
{
    public interface ISocialLogging
    {
        #region EVENTS
        event System.Action LoginCompleted;
        event System.Action LoginFailed;
        #endregion

        bool IsLogin
        {
            get;
        }

        void Login();

        void Logout();
    }
}
