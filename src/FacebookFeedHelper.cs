/*
 * Turns game events into story links and posts them through PPLSDK's social helper, then reports
 * the share to StandardEventWrapper under the same action name. Each public Post method first
 * checks shouldPostActivity and returns without posting when it fails. A private builder then
 * makes a dictionary with one key naming the story object, whose value is baseUrl plus a path and
 * a query string. The player name appears in every link, already escaped by the playerName
 * property.
 */
using UnityEngine;
using JsonFx.Json;
using System.Collections.Generic;

public class FacebookFeedHelper
{
    private static string baseUrl
    {
        // Rebuilt from PPLSDK.HostName on every access, so a host change takes effect on the next
        // post.
        get{return PPLSDK.HostName + "/open_graph/stories/junglecubes/";}
    }
    /// <summary>
    /// A null social name becomes empty, so the check below also blocks posting when no name is
    /// known. The name is escaped for the links' query strings.
    /// </summary>
    private static string playerName{get{return (PPLSDK.SocialName == null) ? string.Empty : System.Uri.EscapeDataString(PPLSDK.SocialName);}}
    /// <summary>
    /// Both conditions must hold; a logged-out player or an empty name posts nothing and reports no
    /// share.
    /// </summary>
    private static bool shouldPostActivity{get{return PPLSDK.IsLoggedIn && playerName != string.Empty;}}

    public static void PostUnlockWorld(int worldNo)
    {
        if(!shouldPostActivity)
            return;

        Dictionary<string,string> param = getUnlockWorldParam(worldNo);
        PPLSDK.SocialHelper.PostActivityFeed("junglecubes:unlock", param, null);
        StandardEventWrapper.GetInstance().FacebookShare("junglecubes:unlock");
    }

    private static Dictionary<string,string> getUnlockWorldParam(int worldNo)
    {
        Dictionary<string,string> param = new Dictionary<string, string>();
        // The name is escaped before being joined into the URL. For example, worldNo 3 gives
        // "...world_unlocked?playerName=<name>&worldNo=3".
        param.Add("world",  baseUrl +  
            "world_unlocked?"                       +
            "playerName="   + playerName            +
            "&worldNo="     + worldNo);
        return param;
    }

    public static void PostUnlockBooster(BoosterTypeDef boosterName)
    {
        if(!shouldPostActivity)
            return;

        // Enum ToString gives the member name, which becomes the booster query value.
        Dictionary<string,string> param = getUnlockBoosterParam(boosterName.ToString());
        PPLSDK.SocialHelper.PostActivityFeed("junglecubes:unlock", param, null);
        StandardEventWrapper.GetInstance().FacebookShare("junglecubes:unlock");
    }

    private static Dictionary<string,string> getUnlockBoosterParam(string boosterName)
    {
        Dictionary<string,string> param = new Dictionary<string, string>();
        // For a booster named Hammer the link ends in
        // "booster_unlocked?playerName=<name>&booster=Hammer".
        param.Add("booster",  baseUrl + 
            "booster_unlocked?"                     +
            "playerName="   + playerName            +
            "&booster="     + boosterName);
        return param;
    }

    public static void PostPassPlayer(string friendName, string friendId, int levelNo)
    {
        if(!shouldPostActivity)
            return;

        Dictionary<string,string> param = getPassPlayerParam(friendName, friendId, levelNo);
        PPLSDK.SocialHelper.PostActivityFeed("junglecubes:outpace", param, null);
        StandardEventWrapper.GetInstance().FacebookShare("junglecubes:outpace");
    }

    private static Dictionary<string,string> getPassPlayerParam(string friendName, string friendId, int levelNo)
    {
        Dictionary<string,string> param = new Dictionary<string, string>();
        // The friend name is escaped, with null sent as empty; the id and level number are
        // appended as they are, so levelNo 12 gives "&levelNo=12".
        param.Add("profile",  baseUrl + 
            "passed_friend?"                    +
            "playerName="   + playerName        +
            "&friendName="  + System.Uri.EscapeDataString(friendName == null ? string.Empty : friendName) +
            "&friendFbId="  + friendId          +
            "&levelNo="     + levelNo);
        return param;
    }

    public static void PostCompleteLevel(int levelNo, int starGained)
    {
        if(!shouldPostActivity)
            return;

        Dictionary<string,string> param = getLevelCompleteParam(levelNo, starGained);
        PPLSDK.SocialHelper.PostActivityFeed("junglecubes:complete", param, null);
        StandardEventWrapper.GetInstance().FacebookShare("junglecubes:complete");
    }

    private static Dictionary<string,string> getLevelCompleteParam(int levelNo, int starGained)
    {
        Dictionary<string,string> param = new Dictionary<string, string>();
        // levelNo 5 with starGained 3 gives
        // "level_completed?playerName=<name>&levelNo=5&starGained=3".
        param.Add("level",  baseUrl + 
            "level_completed?"                  +
            "playerName="   + playerName        +
            "&levelNo="     + levelNo           +
            "&starGained="  + starGained);
        return param;
    }

    public static void PostCompleteBossLevel(int levelNo)
    {
        if(!shouldPostActivity)
            return;

        Dictionary<string,string> param = getBossLevelCompleteParam(levelNo);
        // Shares the "junglecubes:complete" action with normal levels; the "boss_level" key and
        // path tell them apart.
        PPLSDK.SocialHelper.PostActivityFeed("junglecubes:complete", param, null);
        StandardEventWrapper.GetInstance().FacebookShare("junglecubes:complete");
    }
    private static Dictionary<string,string> getBossLevelCompleteParam(int levelNo)
    {
        Dictionary<string,string> param = new Dictionary<string, string>();
        param.Add("boss_level",  baseUrl + 
            "boss_level_completed?"             +
            "playerName="   + playerName        +
            "&levelNo="     + levelNo);
        return param;
    }

    public static void PostShareHeart()
    {
        if(!shouldPostActivity)
            return;
        
        Dictionary<string,string> param = getHeartSharedParam();
        PPLSDK.SocialHelper.PostActivityFeed("junglecubes:share", param, null);
        StandardEventWrapper.GetInstance().FacebookShare("junglecubes:share");
    }
    private static Dictionary<string,string> getHeartSharedParam()
    {
        Dictionary<string,string> param = new Dictionary<string, string>();
        // Takes no event data beyond the player name.
        param.Add("heart",  baseUrl + "heart_shared?playerName="   + playerName);
        return param;
    }

    public static void PostJoinParty()
    {
        if(!shouldPostActivity)
            return;

        Dictionary<string,string> param = getJoinThePartyParam();
        PPLSDK.SocialHelper.PostActivityFeed("junglecubes:join", param, null);
        StandardEventWrapper.GetInstance().FacebookShare("junglecubes:join");
    }
    private static Dictionary<string,string> getJoinThePartyParam()
    {
        Dictionary<string,string> param = new Dictionary<string, string>();
        param.Add("party",  baseUrl + "joined_party?playerName="   + playerName);
        return param;
    }

    /// <summary>
    /// Member names are sent as the bomb query value, so renaming a member changes the posted
    /// links.
    /// </summary>
    public enum BombName
    {
        cross,
        horizontal,
        super,
        surround,
        vertical
    }

    public static void PostCreateBomb(BombName bombName)
    {
        if(!shouldPostActivity)
            return;
        
        Dictionary<string,string> param = getCreateBombParam(bombName.ToString());
        PPLSDK.SocialHelper.PostActivityFeed("junglecubes:create", param, null);
        StandardEventWrapper.GetInstance().FacebookShare("junglecubes:create");
    }

    private static Dictionary<string,string> getCreateBombParam(string bombName)
    {
        Dictionary<string,string> param = new Dictionary<string, string>();
        // PostCreateBomb passes a BombName member name, so surround gives
        // "bomb_created?playerName=<name>&bomb=surround".
        param.Add("bomb",  baseUrl + 
            "bomb_created?"                         +
            "playerName="   + playerName            +
            "&bomb="        + bombName);
        return param;
    }
}
