using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>Device-wide key/value settings, kept in PlayerPrefs.</summary>
public static class PersistentStorage
{
	public static bool Exists(string key) { return PlayerPrefs.HasKey(key); }
	public static string GetString(string key) { return PlayerPrefs.GetString(key); }
	public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
	/// <summary>Sets and writes the prefs to disk at once.</summary>
	public static void SaveString(string key, string value) { PlayerPrefs.SetString(key, value); PlayerPrefs.Save(); }
	/// <summary>Sets the key only when it is not there yet; true when it was set (the first time).</summary>
	public static bool SetStringIfNotExist(string key, string value)
	{
		if (PlayerPrefs.HasKey(key)) return false;
		PlayerPrefs.SetString(key, value);
		return true;
	}
	public static int GetInt(string key) { return PlayerPrefs.GetInt(key); }
	public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
	public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
}

/// <summary>The ids that identify this device to the game server, DeltaDNA and the ad networks.</summary>
public class UniqueIdentifiers
{
	public static readonly UniqueIdentifiers Inst = new UniqueIdentifiers();

	public string GetDeviceID() { return SystemInfo.deviceUniqueIdentifier; }

	/// <summary>The ad network's advertising id; empty, as no ad identifier service runs in this build.</summary>
	public string GetAdvertisingID() { return string.Empty; }
}

public static class AndroidNativeUtils
{
	/// <summary>The device's unique id (an MD5 hex string, as DeviceIDAlias expects); telephony ids are not read.</summary>
	public static string generateDeviceUniqueIdentifier(bool useTelephonyId)
	{
		return SystemInfo.deviceUniqueIdentifier;
	}
}

public static class UUIDGenerator
{
	public static string Generate() { return Guid.NewGuid().ToString(); }
}

/// <summary>
/// AES-256 encryption of saved text with a key derived from the passphrase (PBKDF2, random salt and IV).
/// The optimized form derives the key with fewer rounds; the form is stored with the text, so Decrypt reads both.
/// </summary>
public static class StringCipher
{
	private const int SaltSize = 16, FullRounds = 1000, OptimizedRounds = 10;

	public static string Encrypt(string plainText, string passPhrase, bool optimized)
	{
		byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
		using (Aes aes = createAes(passPhrase, salt, optimized))
		{
			aes.GenerateIV();
			byte[] data = Encoding.UTF8.GetBytes(plainText);
			byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
			var output = new MemoryStream();
			output.WriteByte(optimized ? (byte)1 : (byte)0);
			output.Write(salt, 0, salt.Length);
			output.Write(aes.IV, 0, aes.IV.Length);
			output.Write(cipher, 0, cipher.Length);
			return Convert.ToBase64String(output.ToArray());
		}
	}

	/// <summary>Throws FormatException when the text is not something Encrypt wrote with this passphrase.</summary>
	public static string Decrypt(string cipherText, string passPhrase, bool optimized)
	{
		byte[] all = Convert.FromBase64String(cipherText);
		if (all.Length < 1 + SaltSize + 32) throw new FormatException("[StringCipher]Text too short");
		byte[] salt = new byte[SaltSize];
		Array.Copy(all, 1, salt, 0, SaltSize);
		using (Aes aes = createAes(passPhrase, salt, all[0] == 1))
		{
			byte[] iv = new byte[16];
			Array.Copy(all, 1 + SaltSize, iv, 0, 16);
			aes.IV = iv;
			int start = 1 + SaltSize + 16;
			try { return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(all, start, all.Length - start)); }
			catch (CryptographicException e) { throw new FormatException("[StringCipher]" + e.Message); }
		}
	}

	private static Aes createAes(string passPhrase, byte[] salt, bool optimized)
	{
		Aes aes = Aes.Create();
		aes.Key = Rfc2898DeriveBytes.Pbkdf2(passPhrase, salt, optimized ? OptimizedRounds : FullRounds, HashAlgorithmName.SHA256, 32);
		return aes;
	}
}

/// <summary>A Dictionary that XmlSerializer can write and read: &lt;item&gt;&lt;key/&gt;&lt;value/&gt;&lt;/item&gt; per entry.</summary>
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
{
	private static readonly XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
	private static readonly XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

	public XmlSchema GetSchema() { return null; }

	public void ReadXml(XmlReader reader)
	{
		bool empty = reader.IsEmptyElement;
		reader.Read();
		if (empty) return;
		while (reader.NodeType != XmlNodeType.EndElement)
		{
			if (reader.NodeType != XmlNodeType.Element) { reader.Read(); continue; }
			reader.ReadStartElement("item");
			reader.ReadStartElement("key");
			TKey key = (TKey)keySerializer.Deserialize(reader);
			reader.ReadEndElement();
			reader.ReadStartElement("value");
			TValue value = (TValue)valueSerializer.Deserialize(reader);
			reader.ReadEndElement();
			reader.ReadEndElement();
			this[key] = value;
			reader.MoveToContent();
		}
		reader.ReadEndElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		foreach (KeyValuePair<TKey, TValue> pair in this)
		{
			writer.WriteStartElement("item");
			writer.WriteStartElement("key");
			keySerializer.Serialize(writer, pair.Key);
			writer.WriteEndElement();
			writer.WriteStartElement("value");
			valueSerializer.Serialize(writer, pair.Value);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
