// Stand-in for the JsonFx.Json 1.x library, handing on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using NJ = Newtonsoft.Json;

namespace JsonFx.Json
{
	/// <summary>
	/// Writes .NET values as JSON the way JsonFx 1.x did. The value is turned into a JToken tree
	/// here and Newtonsoft writes the text. Each Write appends to the underlying TextWriter.
	/// <list type="bullet">
	/// <item>objects: public properties with getter and setter, then public fields, named by
	/// [JsonName] or member name;</item>
	/// <item>IDictionary: a JSON object keyed by the keys' invariant text; other IEnumerable: an
	/// array;</item>
	/// <item>enums: their name ([JsonName] if set; flags as "A, B"); DateTime: ISO-8601 "s" format
	/// with "Z" for UTC/local times (or settings.DateTimeSerializer); Guid: text; TimeSpan: ticks;
	/// float/double in round-trip form, NaN/Infinity as null; long/ulong/decimal that a double
	/// cannot hold exactly as a string; delegates as null;</item>
	/// <item>with settings.TypeHintName set, an object whose runtime type differs from its
	/// declared type (always at the top level) gets that member first, holding
	/// "Full.Type.Name, AssemblyName".</item>
	/// </list>
	/// </summary>
	public class JsonWriter
	{
		private readonly TextWriter writer;
		private readonly JsonWriterSettings settings;

		// While a custom DateTimeSerializer runs, what it writes is caught here instead of going
		// to the output.
		private List<JToken> capture;

		public JsonWriter(TextWriter output, JsonWriterSettings settings)
		{
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			this.writer = output;
			this.settings = settings ?? new JsonWriterSettings();
		}

		public JsonWriter(StringBuilder output)
			: this(output, new JsonWriterSettings())
		{
		}

		public JsonWriter(StringBuilder output, JsonWriterSettings settings)
			: this(new StringWriter(output, CultureInfo.InvariantCulture), settings)
		{
		}

		/// <summary>Creates (or truncates) the file and writes UTF-8 to it; flush/close TextWriter when done.</summary>
		public JsonWriter(string outputFileName, JsonWriterSettings settings)
			: this(new StreamWriter(new FileStream(outputFileName, FileMode.Create, FileAccess.Write, FileShare.Read), new UTF8Encoding(false)), settings)
		{
		}

		/// <summary>The writer the JSON text goes to.</summary>
		public TextWriter TextWriter
		{
			get { return this.writer; }
		}

		/// <summary>Serializes value with default settings (compact, no type hints).</summary>
		public static string Serialize(object value)
		{
			var output = new StringBuilder();
			new JsonWriter(output).Write(value);
			return output.ToString();
		}

		/// <summary>Appends value as JSON text.</summary>
		public void Write(object value)
		{
			if (this.capture != null)
			{
				this.capture.Add(this.ToToken(value, null, 0));
				return;
			}
			JToken token = this.ToToken(value, null, 0);
			this.writer.Write(this.Format(token));
		}

		// ---------------------------------------------------------------- text

		private string Format(JToken token)
		{
			var text = new StringWriter(CultureInfo.InvariantCulture);
			if (this.settings.PrettyPrint)
			{
				text.NewLine = this.settings.NewLine ?? Environment.NewLine;
			}
			using (var json = new NJ.JsonTextWriter(text))
			{
				json.StringEscapeHandling = NJ.StringEscapeHandling.EscapeNonAscii;
				json.CloseOutput = false;
				if (this.settings.PrettyPrint)
				{
					json.Formatting = NJ.Formatting.Indented;
					string tab = this.settings.Tab ?? string.Empty;
					json.Indentation = tab.Length;
					json.IndentChar = tab.Length > 0 ? tab[0] : ' ';
				}
				else
				{
					json.Formatting = NJ.Formatting.None;
				}
				token.WriteTo(json);
				json.Flush();
			}
			return text.ToString();
		}

		// ---------------------------------------------------------------- tokens

		private JToken ToToken(object value, Type declaredType, int depth)
		{
			if (value == null || value is DBNull)
			{
				return JValue.CreateNull();
			}

			var jtoken = value as JToken;
			if (jtoken != null)
			{
				return jtoken.DeepClone();
			}

			var text = value as string;
			if (text != null)
			{
				return new JValue(text);
			}

			Type type = value.GetType();
			if (type.IsEnum)
			{
				return new JValue(JsonFxReflection.GetEnumName(value));
			}

			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					return new JValue((bool)value);
				case TypeCode.Char:
					return new JValue(value.ToString());
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
					return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				case TypeCode.Int64:
				{
					long number = (long)value;
					return FitsDouble(number) ? new JValue(number) : new JValue(number.ToString(CultureInfo.InvariantCulture));
				}
				case TypeCode.UInt64:
				{
					ulong number = (ulong)value;
					return FitsDouble(number) ? new JValue(number) : new JValue(number.ToString(CultureInfo.InvariantCulture));
				}
				case TypeCode.Single:
				{
					float number = (float)value;
					if (float.IsNaN(number) || float.IsInfinity(number))
					{
						return JValue.CreateNull();
					}
					return new JRaw(number.ToString("R", CultureInfo.InvariantCulture));
				}
				case TypeCode.Double:
				{
					double number = (double)value;
					if (double.IsNaN(number) || double.IsInfinity(number))
					{
						return JValue.CreateNull();
					}
					return new JRaw(number.ToString("R", CultureInfo.InvariantCulture));
				}
				case TypeCode.Decimal:
				{
					decimal number = (decimal)value;
					string digits = number.ToString(CultureInfo.InvariantCulture);
					return FitsDouble(number) ? (JToken)new JRaw(digits) : new JValue(digits);
				}
				case TypeCode.DateTime:
					return this.DateTimeToken((DateTime)value);
			}

			if (value is Guid)
			{
				return new JValue(((Guid)value).ToString("D"));
			}
			if (value is TimeSpan)
			{
				return new JValue(((TimeSpan)value).Ticks);
			}
			if (value is DateTimeOffset)
			{
				return new JValue(((DateTimeOffset)value).ToString("o", CultureInfo.InvariantCulture));
			}
			if (value is Uri || value is Version)
			{
				return new JValue(value.ToString());
			}
			if (value is Type)
			{
				return new JValue(((Type)value).FullName);
			}
			if (value is Delegate)
			{
				return JValue.CreateNull();
			}

			depth++;
			if (depth > this.settings.MaxDepth)
			{
				throw new JsonSerializationException(string.Format("The maxiumum depth of {0} was exceeded. Check for cycles in object graph.", this.settings.MaxDepth));
			}

			var dictionary = value as IDictionary;
			if (dictionary != null)
			{
				Type keyType, valueType;
				if (!JsonFxReflection.TryGetDictionaryTypes(type, out keyType, out valueType))
				{
					valueType = null;
				}
				var obj = new JObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					obj[this.KeyText(entry.Key)] = this.ToToken(entry.Value, valueType, depth);
				}
				return obj;
			}

			Type dictKey, dictValue;
			if (JsonFxReflection.TryGetDictionaryTypes(type, out dictKey, out dictValue))
			{
				// A generic dictionary that is not an IDictionary: walk its KeyValuePairs.
				var obj = new JObject();
				foreach (object pair in (IEnumerable)value)
				{
					Type pairType = pair.GetType();
					object key = pairType.GetProperty("Key").GetValue(pair, null);
					object item = pairType.GetProperty("Value").GetValue(pair, null);
					obj[this.KeyText(key)] = this.ToToken(item, dictValue, depth);
				}
				return obj;
			}

			var enumerable = value as IEnumerable;
			if (enumerable != null)
			{
				Type itemType = JsonFxReflection.GetEnumerableElementType(type);
				var array = new JArray();
				foreach (object item in enumerable)
				{
					array.Add(this.ToToken(item, itemType, depth));
				}
				return array;
			}

			return this.ObjectToken(value, type, declaredType, depth);
		}

		private JToken ObjectToken(object value, Type type, Type declaredType, int depth)
		{
			var obj = new JObject();
			string hintName = this.settings.TypeHintName;
			if (!string.IsNullOrEmpty(hintName))
			{
				Type declared = declaredType == null ? null : (Nullable.GetUnderlyingType(declaredType) ?? declaredType);
				if (declared != type)
				{
					obj[hintName] = JsonFxReflection.GetTypeHint(type);
				}
			}

			foreach (JsonFxReflection.JsonMember member in JsonFxReflection.GetMembers(type).Ordered)
			{
				if (!member.CanRead || obj.ContainsKey(member.Name))
				{
					continue;
				}
				object memberValue = member.GetValue(value);
				obj[member.Name] = this.ToToken(memberValue, member.MemberType, depth);
			}
			return obj;
		}

		private string KeyText(object key)
		{
			if (key == null)
			{
				return string.Empty;
			}
			if (key.GetType().IsEnum)
			{
				return JsonFxReflection.GetEnumName(key);
			}
			return Convert.ToString(key, CultureInfo.InvariantCulture);
		}

		private JToken DateTimeToken(DateTime value)
		{
			WriteDelegate<DateTime> custom = this.settings.DateTimeSerializer;
			if (custom != null)
			{
				List<JToken> outer = this.capture;
				var caught = new List<JToken>();
				this.capture = caught;
				try
				{
					custom(this, value);
				}
				finally
				{
					this.capture = outer;
				}
				return caught.Count > 0 ? caught[0] : JValue.CreateNull();
			}

			switch (value.Kind)
			{
				case DateTimeKind.Local:
					return new JValue(value.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture) + "Z");
				case DateTimeKind.Utc:
					return new JValue(value.ToString("s", CultureInfo.InvariantCulture) + "Z");
				default:
					return new JValue(value.ToString("s", CultureInfo.InvariantCulture));
			}
		}

		private static bool FitsDouble(decimal value)
		{
			try
			{
				return (decimal)decimal.ToDouble(value) == value;
			}
			catch (OverflowException)
			{
				return false;
			}
		}
	}
}
