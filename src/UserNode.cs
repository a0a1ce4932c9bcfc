/*
 * Base node with an id and an unlocked flag.
 */
using System.Xml.Serialization;
public class UserNode
{
    public int NodeId;
    public bool Unlocked;
}
