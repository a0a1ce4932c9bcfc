/*
 * Reward detail carrying a cooldown in hours, read from an XML attribute.
 */
using System.Xml.Serialization;
using UnityEngine;

public class ReuseRewardDetail : BaseRewardDetail
{
    [XmlAttribute("CoolDownInHours")]
    public double CoolDownInHours;
}
