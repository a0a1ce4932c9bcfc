// Stand-in for the JsonFx.Json 1.x library, handing on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json.Linq;
using NJ = Newtonsoft.Json;

namespace JsonFx.Json
{
	/// <summary>
	/// Reads one JSON text. Newtonsoft parses it to a JToken tree; this class turns the tree into
	/// .NET values the way JsonFx 1.x did:
	/// <list type="bullet">
	/// <item>untyped (no type, or object): objects become Dictionary&lt;string, object&gt;, arrays
	/// object[], integers int (or long when they do not fit, double beyond that), other numbers
	/// double, strings string, true/false bool, null null;</item>
	/// <item>typed: public fields and public properties with a setter, matched by [JsonName] or
	/// member name (case-sensitive); unknown JSON members are ignored, missing ones keep the
	/// value the constructor gave them;</item>
	/// <item>with TypeHintName set, an object carrying that member is read as the named type when
	/// the target is object or a base of it (the hint member itself is not stored).</item>
	/// </list>
	/// Empty or null input reads as null (default(T)); malformed input throws
	/// JsonDeserializationException.
	/// </summary>
	public class JsonReader
	{
		private readonly string source;
		private readonly JsonReaderSettings settings;

		public JsonReader(string input)
			: this(input, new JsonReaderSettings())
		{
		}

		public JsonReader(string input, JsonReaderSettings settings)
		{
			this.source = input;
			this.settings = settings ?? new JsonReaderSettings();
		}

		// ---------------------------------------------------------------- static helpers

		public static object Deserialize(string value)
		{
			return new JsonReader(value).Deserialize();
		}

		public static T Deserialize<T>(string value)
		{
			return new JsonReader(value).Deserialize<T>();
		}

		/// <summary>
		/// Like the instance Deserialize(Type): a JSON array read for a List&lt;T&gt;-like type comes
		/// back as T[] (as JsonFx 1.x gave it), so "as object[]" works for class elements.
		/// </summary>
		public static object Deserialize(string value, Type type)
		{
			return new JsonReader(value).Deserialize(type);
		}

		// ---------------------------------------------------------------- instance API

		public object Deserialize()
		{
			JToken token = this.Parse();
			return token == null ? null : this.ReadUntyped(token);
		}

		/// <summary>
		/// Reads into type. At the top level, an array read for a non-array collection type
		/// (List&lt;T&gt;, IList&lt;T&gt;, ...) is returned as T[], which is what JsonFx 1.x returned here.
		/// </summary>
		public object Deserialize(Type type)
		{
			JToken token = this.Parse();
			if (token == null)
			{
				return DefaultOf(type);
			}
			if (token.Type == JTokenType.Array && type != null && !type.IsArray && type != typeof(string)
				&& type != typeof(object) && !JsonFxReflection.IsDictionaryType(type))
			{
				Type element = JsonFxReflection.GetEnumerableElementType(type);
				if (element != null)
				{
					return this.ReadValue(token, element.MakeArrayType());
				}
			}
			return this.ReadValue(token, type);
		}

		/// <summary>Reads into T, fully converted (List&lt;T&gt; gives a List&lt;T&gt;).</summary>
		public T Deserialize<T>()
		{
			JToken token = this.Parse();
			if (token == null)
			{
				return default(T);
			}
			object value = this.ReadValue(token, typeof(T));
			return value == null ? default(T) : (T)value;
		}

		// ---------------------------------------------------------------- parsing

		private JToken Parse()
		{
			if (string.IsNullOrWhiteSpace(this.source))
			{
				return null;
			}
			try
			{
				using (var textReader = new StringReader(this.source))
				using (var jsonReader = new NJ.JsonTextReader(textReader))
				{
					jsonReader.DateParseHandling = NJ.DateParseHandling.None;
					jsonReader.FloatParseHandling = NJ.FloatParseHandling.Double;
					jsonReader.MaxDepth = null;
					var loadSettings = new JsonLoadSettings
					{
						CommentHandling = CommentHandling.Ignore,
						LineInfoHandling = LineInfoHandling.Ignore,
						DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Replace,
					};
					return JToken.ReadFrom(jsonReader, loadSettings);
				}
			}
			catch (NJ.JsonReaderException ex)
			{
				// JsonFx 1.x gives this exception the character index where reading failed. Here
				// only Newtonsoft's message and its exception are passed on, and no position is
				// recorded.
				throw new JsonDeserializationException(ex.Message, ex);
			}
		}

		// ---------------------------------------------------------------- untyped

		private object ReadUntyped(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
				{
					var obj = (JObject)token;
					Type hinted = this.GetHintedType(obj, null);
					if (hinted != null)
					{
						return this.ReadObject(obj, hinted);
					}
					var dictionary = new Dictionary<string, object>();
					foreach (JProperty property in obj.Properties())
					{
						dictionary[property.Name] = this.ReadUntyped(property.Value);
					}
					return dictionary;
				}
				case JTokenType.Array:
				{
					var array = (JArray)token;
					var result = new object[array.Count];
					for (int i = 0; i < result.Length; i++)
					{
						result[i] = this.ReadUntyped(array[i]);
					}
					return result;
				}
				default:
					return ScalarOf(token);
			}
		}

		/// <summary>The plain .NET value of a scalar token: int, long, double, bool, string or null.</summary>
		private static object ScalarOf(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				case JTokenType.Integer:
				{
					object raw = ((JValue)token).Value;
					if (raw is BigInteger)
					{
						var big = (BigInteger)raw;
						if (big >= long.MinValue && big <= long.MaxValue)
						{
							raw = (long)big;
						}
						else
						{
							return (double)big;
						}
					}
					long number = Convert.ToInt64(raw, CultureInfo.InvariantCulture);
					if (number >= int.MinValue && number <= int.MaxValue)
					{
						return (int)number;
					}
					return number;
				}
				case JTokenType.Float:
					return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
				case JTokenType.Boolean:
					return (bool)((JValue)token).Value;
				case JTokenType.String:
					return (string)((JValue)token).Value;
				default:
				{
					// Dates, GUIDs and the like do not come out of the parser as configured; keep
					// their text.
					var value = token as JValue;
					if (value == null || value.Value == null)
					{
						return null;
					}
					return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
				}
			}
		}

		// ---------------------------------------------------------------- typed

		private object ReadValue(JToken token, Type target)
		{
			if (target == null || target == typeof(object))
			{
				return this.ReadUntyped(token);
			}

			if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
			{
				return this.NullFor(target);
			}

			Type underlying = Nullable.GetUnderlyingType(target);
			if (underlying != null)
			{
				target = underlying;
			}

			if (typeof(JToken).IsAssignableFrom(target))
			{
				return target.IsInstanceOfType(token) ? token.DeepClone() : null;
			}

			switch (token.Type)
			{
				case JTokenType.Object:
					return this.ReadObject((JObject)token, target);
				case JTokenType.Array:
					return this.ReadArray((JArray)token, target);
				default:
					return this.CoerceScalar(ScalarOf(token), target, token);
			}
		}

		private object NullFor(Type target)
		{
			if (!target.IsValueType || Nullable.GetUnderlyingType(target) != null)
			{
				return null;
			}
			if (!this.settings.AllowNullValueTypes)
			{
				throw new JsonTypeCoercionException(string.Format("{0} does not accept null as a value", target.FullName));
			}
			return Activator.CreateInstance(target);
		}

		private static object DefaultOf(Type type)
		{
			return type != null && type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
		}

		private Type GetHintedType(JObject obj, Type target)
		{
			string hintName = this.settings.TypeHintName;
			if (string.IsNullOrEmpty(hintName))
			{
				return null;
			}
			JToken hint;
			if (!obj.TryGetValue(hintName, StringComparison.Ordinal, out hint) || hint.Type != JTokenType.String)
			{
				return null;
			}
			Type hinted = JsonFxReflection.ResolveType((string)hint);
			if (hinted == null)
			{
				return null;
			}
			if (target != null && target != typeof(object) && !target.IsAssignableFrom(hinted))
			{
				return null;
			}
			return hinted;
		}

		private object ReadObject(JObject obj, Type target)
		{
			Type hinted = this.GetHintedType(obj, target);
			bool skipHint = hinted != null;
			if (hinted != null)
			{
				target = hinted;
			}

			if (target == typeof(string))
			{
				return obj.ToString(NJ.Formatting.None);
			}

			if (JsonFxReflection.IsDictionaryType(target))
			{
				return this.ReadDictionary(obj, target, skipHint);
			}

			if (target.IsPrimitive || target.IsEnum || target == typeof(decimal) || target == typeof(DateTime)
				|| typeof(IEnumerable).IsAssignableFrom(target) || typeof(Delegate).IsAssignableFrom(target))
			{
				if (typeof(Delegate).IsAssignableFrom(target))
				{
					return null;
				}
				throw new JsonTypeCoercionException(string.Format("Cannot read a JSON object into {0}.", target.FullName));
			}

			object instance = JsonFxReflection.CreateInstance(target);
			JsonFxReflection.TypeMembers members = JsonFxReflection.GetMembers(target);
			string hintName = this.settings.TypeHintName;
			foreach (JProperty property in obj.Properties())
			{
				if (skipHint && string.Equals(property.Name, hintName, StringComparison.Ordinal))
				{
					continue;
				}
				JsonFxReflection.JsonMember member;
				if (!members.ByName.TryGetValue(property.Name, out member))
				{
					continue;
				}
				object value = this.ReadValue(property.Value, member.MemberType);
				member.SetValue(instance, value);
			}
			return instance;
		}

		private object ReadDictionary(JObject obj, Type target, bool skipHint)
		{
			Type keyType, valueType;
			if (!JsonFxReflection.TryGetDictionaryTypes(target, out keyType, out valueType))
			{
				keyType = typeof(string);
				valueType = typeof(object);
			}

			Type concrete = target;
			if (target.IsInterface || target.IsAbstract)
			{
				concrete = target == typeof(IDictionary) ? typeof(Dictionary<string, object>) : typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
				if (!target.IsAssignableFrom(concrete))
				{
					throw new JsonTypeCoercionException(string.Format("Cannot create a dictionary for {0}.", target.FullName));
				}
			}
			object instance = JsonFxReflection.CreateInstance(concrete);
			var plain = instance as IDictionary;
			var indexer = plain == null ? concrete.GetProperty("Item", valueType, new[] { keyType }) : null;
			if (plain == null && indexer == null)
			{
				throw new JsonTypeCoercionException(string.Format("Cannot fill dictionary type {0}.", target.FullName));
			}

			string hintName = this.settings.TypeHintName;
			foreach (JProperty property in obj.Properties())
			{
				if (skipHint && string.Equals(property.Name, hintName, StringComparison.Ordinal))
				{
					continue;
				}
				object key = keyType == typeof(string) || keyType == typeof(object)
					? property.Name
					: this.CoerceScalar(property.Name, keyType, null);
				object value = this.ReadValue(property.Value, valueType);
				if (plain != null)
				{
					plain[key] = value;
				}
				else
				{
					indexer.SetValue(instance, value, new[] { key });
				}
			}
			return instance;
		}

		private object ReadArray(JArray array, Type target)
		{
			if (target == typeof(string))
			{
				return array.ToString(NJ.Formatting.None);
			}

			if (target.IsArray)
			{
				if (target.GetArrayRank() != 1)
				{
					throw new JsonTypeCoercionException(string.Format("Multi-dimensional array {0} is not supported.", target.FullName));
				}
				Type element = target.GetElementType();
				Array result = Array.CreateInstance(element, array.Count);
				for (int i = 0; i < array.Count; i++)
				{
					result.SetValue(this.ReadValue(array[i], element), i);
				}
				return result;
			}

			if (JsonFxReflection.IsDictionaryType(target) || !typeof(IEnumerable).IsAssignableFrom(target))
			{
				throw new JsonTypeCoercionException(string.Format("Cannot read a JSON array into {0}.", target.FullName));
			}

			Type itemType = JsonFxReflection.GetEnumerableElementType(target);
			Type concrete = target;
			if (target.IsInterface || target.IsAbstract)
			{
				if (itemType != null && target.IsAssignableFrom(typeof(List<>).MakeGenericType(itemType)))
				{
					concrete = typeof(List<>).MakeGenericType(itemType);
				}
				else if (target.IsAssignableFrom(typeof(ArrayList)) && target != typeof(IEnumerable))
				{
					concrete = typeof(ArrayList);
				}
				else if (target == typeof(IEnumerable))
				{
					return this.ReadUntyped(array);
				}
				else if (itemType != null && target.IsAssignableFrom(typeof(HashSet<>).MakeGenericType(itemType)))
				{
					concrete = typeof(HashSet<>).MakeGenericType(itemType);
				}
				else
				{
					throw new JsonTypeCoercionException(string.Format("Cannot create a collection for {0}.", target.FullName));
				}
			}
			if (itemType == null)
			{
				itemType = typeof(object);
			}

			object instance = JsonFxReflection.CreateInstance(concrete);
			var list = instance as IList;
			System.Reflection.MethodInfo add = null;
			if (list == null)
			{
				add = concrete.GetMethod("Add", new[] { itemType })
					?? concrete.GetMethod("Enqueue", new[] { itemType })
					?? concrete.GetMethod("Push", new[] { itemType });
				if (add == null)
				{
					throw new JsonTypeCoercionException(string.Format("Cannot fill collection type {0}.", target.FullName));
				}
			}
			foreach (JToken item in array)
			{
				object value = this.ReadValue(item, itemType);
				if (list != null)
				{
					list.Add(value);
				}
				else
				{
					add.Invoke(instance, new[] { value });
				}
			}
			return instance;
		}

		private object CoerceScalar(object value, Type target, JToken token)
		{
			if (value == null)
			{
				return this.NullFor(target);
			}
			Type underlying = Nullable.GetUnderlyingType(target);
			if (underlying != null)
			{
				target = underlying;
			}
			if (target == typeof(object) || target.IsInstanceOfType(value))
			{
				return value;
			}

			try
			{
				if (target.IsEnum)
				{
					var text = value as string;
					if (text != null)
					{
						return JsonFxReflection.ParseEnum(target, text);
					}
					if (value is bool)
					{
						return Enum.ToObject(target, (bool)value ? 1 : 0);
					}
					return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
				}
				if (target == typeof(string))
				{
					if (value is double)
					{
						return ((double)value).ToString("R", CultureInfo.InvariantCulture);
					}
					return Convert.ToString(value, CultureInfo.InvariantCulture);
				}
				if (target == typeof(DateTime))
				{
					return ParseDateTime(Convert.ToString(value, CultureInfo.InvariantCulture));
				}
				if (target == typeof(DateTimeOffset))
				{
					return DateTimeOffset.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
				}
				if (target == typeof(Guid))
				{
					return Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
				}
				if (target == typeof(TimeSpan))
				{
					var text = value as string;
					if (text != null)
					{
						return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
					}
					return TimeSpan.FromTicks(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				}
				if (target == typeof(Uri))
				{
					return new Uri(Convert.ToString(value, CultureInfo.InvariantCulture), UriKind.RelativeOrAbsolute);
				}
				if (target == typeof(Version))
				{
					return Version.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
				}
				if (target == typeof(char))
				{
					var text = value as string;
					if (text != null)
					{
						return text.Length > 0 ? text[0] : '\0';
					}
					return Convert.ToChar(Convert.ToInt32(value, CultureInfo.InvariantCulture));
				}
				if (target == typeof(bool))
				{
					var text = value as string;
					if (text != null)
					{
						text = text.Trim();
						double number;
						if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
						{
							return number != 0;
						}
						return bool.Parse(text);
					}
					return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
				}
				if (target.IsPrimitive || target == typeof(decimal))
				{
					var text = value as string;
					if (text != null)
					{
						text = text.Trim();
						if (target == typeof(float) || target == typeof(double) || target == typeof(decimal))
						{
							return Convert.ChangeType(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), target, CultureInfo.InvariantCulture);
						}
					}
					return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
				}
				if (target.IsArray || (typeof(IEnumerable).IsAssignableFrom(target) && !JsonFxReflection.IsDictionaryType(target)))
				{
					// A lone value read into a collection becomes a one-item collection.
					return this.ReadArray(new JArray(token ?? new JValue(value)), target);
				}
				if (typeof(Delegate).IsAssignableFrom(target))
				{
					return null;
				}
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
				{
					return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
				}
			}
			catch (JsonTypeCoercionException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new JsonTypeCoercionException(string.Format("Error converting JSON value {0} to {1}: {2}", value, target.FullName, ex.Message), ex);
			}
			throw new JsonTypeCoercionException(string.Format("Cannot convert JSON value {0} ({1}) to {2}.", value, value.GetType().Name, target.FullName));
		}

		private static DateTime ParseDateTime(string text)
		{
			DateTime date;
			const DateTimeStyles styles = DateTimeStyles.RoundtripKind | DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault;
			if (DateTime.TryParse(text, CultureInfo.InvariantCulture, styles, out date))
			{
				return date;
			}
			// Text written by a custom DateTimeSerializer with DateTime.ToString() is in the
			// current culture's format.
			if (DateTime.TryParse(text, CultureInfo.CurrentCulture, styles, out date))
			{
				return date;
			}
			throw new JsonTypeCoercionException(string.Format("\"{0}\" is not a valid DateTime.", text));
		}
	}
}
