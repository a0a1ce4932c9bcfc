/*
 * Converts objects to and from XML with XmlSerializer, moving text through UTF-8 byte buffers.
 * Typed deserialization catches every exception and returns null or default(T) instead.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace NorneRel.Data
{
	public class XMLDataSerializer : IDataSerializer
	{
		public XMLDataSerializer()
		{
		}

		/// <summary>
		/// Does no parsing and returns null for any input.
		/// </summary>
		public object Deserialize(string dataString)
		{
			return null;
		}

		public object Deserialize(string dataString, Type type)
		{
			// The string is encoded to UTF-8 and parsed from memory with DTDs prohibited. A
			// malformed document, a DTD or a type mismatch all end in the catch and give null.
			XmlSerializer serializer = new XmlSerializer(type);
			MemoryStream ms = new MemoryStream(StringToUTF8ByteArray(dataString));
			XmlReader reader = XmlReader.Create(ms, CreateSafeReaderSettings());
			try
			{
				return serializer.Deserialize(reader);
			}
			catch
			{
				return null;
			}
		}

		public T Deserialize<T>(string dataString)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			MemoryStream ms = new MemoryStream(StringToUTF8ByteArray(dataString));
			XmlReader reader = XmlReader.Create(ms, CreateSafeReaderSettings());
			try
			{
				// A failed parse or cast gives default(T), which for reference types looks the
				// same as a null result.
				return (T) serializer.Deserialize(reader);
			}
			catch
			{
				return default(T);
			}
		}
		
		/// <summary>
		/// Serialize the specified data object to XML string and returns it as a string
		/// </summary>
		/// <param name="data">Object Data to be serialized into XML string</param>
		public string Serialize(object data)
		{
			string XMLString = null;
			// data must be non-null, because its runtime type selects the serializer. Output goes
			// through a UTF-8 StreamWriter into memory, and the buffered bytes are decoded back to
			// a string.
			XmlSerializer serializer = new XmlSerializer(data.GetType ());
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			StreamWriter streamWriter = new StreamWriter(memoryStream, Encoding.UTF8);    
			serializer.Serialize (streamWriter, data);
			
			XMLString = UTF8ByteArrayToString(memoryStream.ToArray());
			
			return XMLString;
		}

		private static XmlReaderSettings CreateSafeReaderSettings()
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			// Prohibit makes the reader throw on any DTD, and a null resolver means no external
			// resources are fetched.
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			return settings;
		}

		private static string UTF8ByteArrayToString(byte[] characters) {
			
			UTF8Encoding encoding = new UTF8Encoding(); 
			string constructedString = encoding.GetString(characters, 0, characters.Length); 
			return constructedString; 
		} 

		private static byte[] StringToUTF8ByteArray(string xmlString)
		{
			UTF8Encoding encoding = new UTF8Encoding ();
			byte[] byteArray = encoding.GetBytes (xmlString);
			return byteArray;
		}
	}
}
