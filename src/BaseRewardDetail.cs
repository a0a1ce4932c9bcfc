/*
 * Reward records whose fields map to XML attributes for XmlSerializer; the derived type adds one
 * boolean attribute.
 */
using System.Xml.Serialization;

public class BaseRewardDetail
{
    [XmlAttribute("RewardId")]
    public string RewardId;

    [XmlAttribute("GoldAmount")]
    public int GoldAmount;
}

public class AllLevelRewardDetail : BaseRewardDetail
{
    [XmlAttribute("IsGateNode")]
    public bool IsGateNode;
}
