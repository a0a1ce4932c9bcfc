/*
 * Shapes for the adventure map data: a list of chapters, where each chapter gives its level range,
 * gate node, world, boss flag and passport count.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class AdventureData : List<ChapterData>
{
    public AdventureData()
    {
    }
}

public class ChapterData
{
    [XmlAttribute("ChapterId")]
    public int ChapterId;

    [XmlAttribute("NumberOfPassportRequired")]
    public int NumberOfPassportRequired;

    [XmlAttribute("FirstLevelId")]
    public int FirstLevelId;

    [XmlAttribute("LastLevelId")]
    public int LastLevelId;

    [XmlAttribute("HasBoss")]
    public bool HasBoss;

    [XmlAttribute("GateId")]
    public int GateId;

    [XmlAttribute("WorldId")]
    public int WorldId;
}
