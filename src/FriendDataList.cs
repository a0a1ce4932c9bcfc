/*
 * Friend records kept as one user-data list; default data is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendDataList : List<FriendData>, IUserData
{
    public FriendDataList() : base() { }

    public void GenerateDefaultData() { }
}
