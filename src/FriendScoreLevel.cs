/*
 * Groups friend scores under a level id. Each FriendScore writes its social id and score as XML
 * attributes, and the empty constructors let the serializer build instances.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendScoreLevel
{
    public FriendScoreLevel()
    {
    }

    public FriendScoreLevel(int levelId,List<FriendScore> friendScoreList)
    {
        LevelId = levelId;
        FriendScoreList = friendScoreList;
    }
    
    public int LevelId;
    public List<FriendScore> FriendScoreList;
}


public class FriendScore
{

    [System.Xml.Serialization.XmlAttribute("SocialId")]
    public string SocialId;
    [System.Xml.Serialization.XmlAttribute("Score")]
    public int Score;
}
