/*
 * Holds reward details deserialized from XML and exposes them as a typed list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class RewardDetailList
{
    /// <summary>
    /// Each element name maps to its own type, so one list holds base, reuse and all-level details.
    /// </summary>
    [XmlElement("BaseRewardDetail", typeof(BaseRewardDetail)), XmlElement("ReuseRewardDetail", typeof(ReuseRewardDetail)), XmlElement("AllLevelRewardDetail", typeof(AllLevelRewardDetail))]
    public List<BaseRewardDetail> contentList;

    [XmlIgnore]
    public object[] Contents;

    [XmlIgnore]
    public List<BaseRewardDetail> ContentList
    {
        get
        {
            // Built from Contents only when the serialized list is null; items that are not a
            // BaseRewardDetail become null entries.
            if (this.contentList == null)
            {
                this.contentList = this.convertToList(this.Contents);
            }
            return this.contentList;
        }
    }

    private List<BaseRewardDetail> convertToList(object[] objs)
    {
        List<BaseRewardDetail> result = new List<BaseRewardDetail>();
        object[] array = objs;
        for (int i = 0; i < array.Length; i++)
        {
            object obj = array[i];
            result.Add(obj as BaseRewardDetail);
        }
        return result;
    }
}
