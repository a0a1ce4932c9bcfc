/*
 * Per-level friend progress entries saved together as user data; defaults add nothing.
 */
using System.Collections.Generic;

public class FriendProgressList : List<FriendProgress>, IUserData
{
    #region Public Methods
    public FriendProgressList() : base() { }

    public void GenerateDefaultData() { }
    #endregion
}
