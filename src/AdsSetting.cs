/*
 * Record of five fields that XmlSerializer maps to XML attributes.
 */
using System.Xml.Serialization;

public class AdsSetting
{
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create instances.
    /// </summary>
    public AdsSetting()
    {
    }

    [XmlAttribute]
    public string adsLoaderName;

    [XmlAttribute]
    public int pageNo;

    [XmlAttribute]
    public string headerTag;

    [XmlAttribute]
    public string titleTag;

    [XmlAttribute]
    public string bodyTag;
    
}
