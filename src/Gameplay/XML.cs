using System.IO;
using System.Xml;
using System.Xml.Serialization;

/// <summary>XmlSerializer reading and writing of data objects, and app XML files as documents.</summary>
public static class XML
{
	/// <summary>The object the XML text describes; default for empty text.</summary>
	public static T DeserializeObject<T>(string xml)
	{
		if (string.IsNullOrEmpty(xml))
		{
			return default(T);
		}
		using (StringReader reader = new StringReader(xml.TrimStart('\uFEFF')))
		{
			return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
		}
	}

	public static string SerializeObject(object data)
	{
		using (StringWriter writer = new StringWriter())
		{
			new XmlSerializer(data.GetType()).Serialize(writer, data);
			return writer.ToString();
		}
	}

	/// <summary>An app file (FileManager.LoadAppFile path) as an XmlDocument.</summary>
	public static XmlDocument LoadAppBundleXmlDocument(string fileName)
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml(FileManager.LoadAppFile(fileName).TrimStart('\uFEFF'));
		return document;
	}
}
