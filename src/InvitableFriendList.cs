/*
 * List of invitable friends stored as user data; ConvertFromList copies entries from a plain list
 * into a new one.
 */
using UnityEngine;
using System.Collections.Generic;

public class InvitableFriendList : List<InvitableFriendData>, IUserData
{
    public InvitableFriendList() : base()
    {

    }

    public void GenerateDefaultData()
    {
        
    }

    /// <summary>
    /// The returned list is new; only the element references are shared with the input.
    /// </summary>
    public static InvitableFriendList ConvertFromList(List<InvitableFriendData> list)
    {
        InvitableFriendList invitableFriendList = new InvitableFriendList();
        invitableFriendList.AddRange(list);

        return invitableFriendList;
    }
}
