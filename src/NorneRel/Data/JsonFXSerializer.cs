/*
 * Wraps JsonFx reading and writing with one shared pair of settings, so every instance writes and
 * reads the same JSON shape, including type hints.
 */
using JsonFx.Json;
using System;

namespace NorneRel.Data
{
	public class JsonFXSerializer : IDataSerializer
	{
		internal class JsonSettings
		{
			public static readonly JsonWriterSettings writerSettings;

			public static readonly JsonReaderSettings readerSettings;

			/// <summary>
			/// Runs once, before the settings are first used. Writer and reader share the __type
			/// hint name, so objects written with a type hint can be read back as that type. Writer
			/// output has no pretty printing.
			/// </summary>
			static JsonSettings()
			{
				writerSettings = new JsonWriterSettings()
				{
					TypeHintName = "__type",
					PrettyPrint = false,
					DateTimeSerializer = DateTimeWriter
				};
				readerSettings = new JsonReaderSettings()
				{
					TypeHintName = "__type"
				};
			}

			/// <summary>
			/// Dates are written with DateTime.ToString(), which follows the current culture, so
			/// the text depends on the device's culture settings.
			/// </summary>
			private static void DateTimeWriter(JsonWriter writer, DateTime data)
			{
				writer.Write(data.ToString());
			}
		}

		public JsonFXSerializer()
		{
		}

		/// <summary>
		/// This untyped overload lets JsonFx choose the result's shape; the other two convert to
		/// the requested type.
		/// </summary>
		public object Deserialize(string dataString)
		{
			JsonReader jsonFxReader = new JsonReader(dataString, JsonFXSerializer.JsonSettings.readerSettings);
			return jsonFxReader.Deserialize();
		}

		public object Deserialize(string dataString, Type type)
		{
			JsonReader jsonFxReader = new JsonReader(dataString, JsonFXSerializer.JsonSettings.readerSettings);
			return jsonFxReader.Deserialize(type);
		}

		public T Deserialize<T>(string dataString)
		{
			JsonReader jsonFxReader = new JsonReader(dataString, JsonFXSerializer.JsonSettings.readerSettings);
			return jsonFxReader.Deserialize<T>();
		}

		/// <summary>
		/// Serialize the specified data object to JSON string and returns it as a string
		/// </summary>
		/// <param name="data">Object Data to be serialized into JSON string</param>
		public string Serialize(object data)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			JsonFx.Json.JsonWriterSettings settings = JsonFXSerializer.JsonSettings.writerSettings;
			JsonFx.Json.JsonWriter jsonFxWriter = new JsonFx.Json.JsonWriter(stringBuilder, settings);
			jsonFxWriter.Write(data);

			return stringBuilder.ToString();
		}
	}
}
