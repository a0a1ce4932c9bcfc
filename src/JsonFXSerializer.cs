/*
 * Encodes objects as indented JSON through one JsonWriter that keeps appending to a shared
 * StringBuilder, and decodes with a lenient reader that accepts unquoted keys.
 */
using UnityEngine;
using JsonFx.Json;
using System.Text;

public class JsonFXSerializer : ISerializer {

	private JsonWriter writer;
	private JsonWriterSettings writerSettings;
	private StringBuilder stringBuilder;
	private JsonReader reader;
	private JsonReaderSettings readerSettings;
	
	public JsonFXSerializer()
	{
		writerSettings = new JsonWriterSettings();
		writerSettings.PrettyPrint = true;
		writerSettings.Tab = " ";
		writerSettings.MaxDepth = 100;

		stringBuilder = new StringBuilder();

		writer = new JsonWriter(stringBuilder, writerSettings);

		readerSettings = new JsonReaderSettings();
		readerSettings.AllowUnquotedObjectKeys = true;
		readerSettings.AllowNullValueTypes = true;
	}

	public string Encode (object obj)
	{
		// The writer is reused across calls, so the builder is emptied first; otherwise each
		// result would contain every earlier one.
		this.stringBuilder.Length = 0;
		writer.Write(obj);
		return this.stringBuilder.ToString();
	}

	public T Decode<T> (string serializedData)
	{
		this.reader = new JsonReader(serializedData, this.readerSettings);
		return this.reader.Deserialize<T>();
	}
}
