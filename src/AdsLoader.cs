/*
 * Record whose four public fields XmlSerializer maps to XML attributes of one element.
 */
using System.Xml;
using System.Xml.Serialization;

public class AdsLoader
{
    [XmlAttribute]
    public int level;

    [XmlAttribute]
    public string adsLoaderName;

    [XmlAttribute]
    public int pageNo;

    [XmlAttribute]
    public bool multiPage;
}
