/*
 * Describes rewards in an XML-serializable form and expands a named booster pack into its rewards.
 * RewardData holds a list of Reward entries whose fields serialize as XML attributes.
 * RewardPackData keeps a pack name, "None" by default, and GetRewardData maps it through a switch
 * to new Reward objects. Each call returns a fresh list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class RewardData
{
    public List<Reward> RewardList;
}

public class Reward
{
    /// <summary>
    /// As attributes, each Reward serializes as a single element such as &lt;Reward
    /// RewardType="..." ActionType="..." Level="0" Value="5" /&gt; with no child elements.
    /// </summary>
    [XmlAttribute]
    public RewardType RewardType;

    [XmlAttribute]
    public ActionType ActionType; 

    [XmlAttribute]
    public int Level;

    [XmlAttribute]
    public int Value; 
}

public class RewardPackData
{
    #region Reward Pack Data
    public const string REWARD_BOOSTER_PACK_1  = "Pack1";
    public const string REWARD_BOOSTER_PACK_2  = "Pack2";
    public const string REWARD_BOOSTER_PACK_3  = "Pack3";
    public const string REWARD_BOOSTER_PACK_4  = "Pack4";
    public const string REWARD_BOOSTER_PACK_5  = "Pack5";
    public const string REWARD_BOOSTER_PACK_6  = "Pack6";
    public const string REWARD_BOOSTER_PACK_7  = "Pack7";
    public const string REWARD_BOOSTER_PACK_8  = "Pack8";
    public const string REWARD_BOOSTER_PACK_9  = "Pack9";
    public const string REWARD_BOOSTER_PACK_10 = "Pack10";
    public const string REWARD_BOOSTER_PACK_11 = "Pack11";
    public const string REWARD_BOOSTER_PACK_12 = "Pack12";
    public const string REWARD_BOOSTER_PACK_13 = "Pack13";
    public const string REWARD_BOOSTER_PACK_14 = "Pack14";
    public const string REWARD_BOOSTER_PACK_15 = "Pack15";
    public const string REWARD_BOOSTER_PACK_16 = "Pack16";
    public const string REWARD_BOOSTER_PACK_17 = "Pack17";
    public const string REWARD_BOOSTER_NONE    = "None";

    #endregion
    // Constructor
    public RewardPackData() 
    {
        RewardTypeString = REWARD_BOOSTER_NONE;
        Amount = 1;
    }

    public string RewardTypeString { get; set; }
    public int Amount { get; set; }

    /// <summary>
    /// Virtual so a subclass can change how rewards are produced; the base version returns the pack
    /// lookup.
    /// </summary>
    public virtual List<Reward> GetRewardData()
    {
        return GetPackData();
    }

    protected List<Reward> GetPackData()
    {
        List<Reward> rewardList = new List<Reward>();

        // Matching is exact and case-sensitive, so a name with no case, such as "None" or "pack1",
        // yields an empty list.
        switch (this.RewardTypeString)
        {
            case REWARD_BOOSTER_PACK_1:
                // Only RewardType and Value are set; ActionType keeps its enum default and Level
                // stays 0.
                rewardList.Add(new Reward() { RewardType = RewardType.shuffle_board, Value = 5 });
                break;
            case REWARD_BOOSTER_PACK_2:
                rewardList.Add(new Reward() { RewardType = RewardType.destroy_object, Value = 3 });
                break;
            case REWARD_BOOSTER_PACK_3:
                rewardList.Add(new Reward() { RewardType = RewardType.no_time_limitation, Value = 1 });
                break;
        }

        return rewardList;
    }
}
