// Stand-in for the JsonFx.Json 1.x library, handing on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace JsonFx.Json
{
	/// <summary>
	/// Reflection shared by JsonReader and JsonWriter: the members a type reads and writes, enum
	/// names, collection element types and type-hint resolution. Results are cached per type.
	/// </summary>
	internal static class JsonFxReflection
	{
		internal sealed class JsonMember
		{
			public string Name;
			public Type MemberType;
			public PropertyInfo Property;
			public FieldInfo Field;
			public bool CanRead;
			public bool CanWrite;

			public object GetValue(object target)
			{
				try
				{
					return this.Property != null ? this.Property.GetValue(target, null) : this.Field.GetValue(target);
				}
				catch (TargetInvocationException ex) when (ex.InnerException != null)
				{
					ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
					throw;
				}
			}

			public void SetValue(object target, object value)
			{
				try
				{
					if (this.Property != null)
					{
						this.Property.SetValue(target, value, null);
					}
					else
					{
						this.Field.SetValue(target, value);
					}
				}
				catch (TargetInvocationException ex) when (ex.InnerException != null)
				{
					ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
					throw;
				}
			}
		}

		internal sealed class TypeMembers
		{
			/// <summary>Members in write order: public properties first, then public fields.</summary>
			public List<JsonMember> Ordered = new List<JsonMember>();
			/// <summary>Settable members by JSON name (case-sensitive, as JsonFx).</summary>
			public Dictionary<string, JsonMember> ByName = new Dictionary<string, JsonMember>(StringComparer.Ordinal);
		}

		private static readonly ConcurrentDictionary<Type, TypeMembers> memberCache = new ConcurrentDictionary<Type, TypeMembers>();
		private static readonly ConcurrentDictionary<Type, Dictionary<string, object>> enumReadCache = new ConcurrentDictionary<Type, Dictionary<string, object>>();
		private static readonly ConcurrentDictionary<string, Type> typeNameCache = new ConcurrentDictionary<string, Type>(StringComparer.Ordinal);

		public static TypeMembers GetMembers(Type type)
		{
			return memberCache.GetOrAdd(type, BuildMembers);
		}

		/// <summary>
		/// JsonFx 1.x leaves out members marked [JsonIgnore] when it reads and writes them, but
		/// this list never checks for that attribute, so such members are still read and written.
		/// </summary>
		private static TypeMembers BuildMembers(Type type)
		{
			var result = new TypeMembers();
			bool anonymous = IsAnonymousType(type);
			var seen = new HashSet<string>(StringComparer.Ordinal);

			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.GetIndexParameters().Length != 0 || !property.CanRead)
				{
					continue;
				}
				if (!property.CanWrite && !anonymous)
				{
					continue;
				}
				var member = new JsonMember
				{
					Name = GetJsonName(property) ?? property.Name,
					MemberType = property.PropertyType,
					Property = property,
					CanRead = true,
					CanWrite = property.CanWrite,
				};
				Add(result, seen, member);
			}

			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				var member = new JsonMember
				{
					Name = GetJsonName(field) ?? field.Name,
					MemberType = field.FieldType,
					Field = field,
					CanRead = true,
					CanWrite = !field.IsLiteral,
				};
				Add(result, seen, member);
			}
			return result;
		}

		private static void Add(TypeMembers result, HashSet<string> seen, JsonMember member)
		{
			// A member hidden with "new" shows up twice; the most derived one comes first and wins.
			if (!seen.Add(member.Name))
			{
				return;
			}
			result.Ordered.Add(member);
			if (member.CanWrite)
			{
				result.ByName[member.Name] = member;
			}
		}

		public static string GetJsonName(MemberInfo member)
		{
			var attribute = member.GetCustomAttribute<JsonNameAttribute>(true);
			if (attribute == null || string.IsNullOrEmpty(attribute.Name))
			{
				return null;
			}
			return attribute.Name;
		}

		private static bool IsAnonymousType(Type type)
		{
			return type.IsDefined(typeof(CompilerGeneratedAttribute), false)
				&& type.Name.Contains("AnonymousType");
		}

		// ---------------------------------------------------------------- enums

		/// <summary>Enum value as written: its [JsonName] or name; combined flags joined by ", ".</summary>
		public static string GetEnumName(object value)
		{
			Type type = value.GetType();
			string name = Enum.GetName(type, value);
			if (name != null)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
				return (field != null ? GetJsonName(field) : null) ?? name;
			}
			if (type.IsDefined(typeof(FlagsAttribute), false))
			{
				ulong bits = ToUInt64(value);
				var parts = new List<string>();
				ulong covered = 0;
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					ulong flag = ToUInt64(field.GetValue(null));
					if (flag != 0 && (bits & flag) == flag && (covered & flag) != flag)
					{
						parts.Add(GetJsonName(field) ?? field.Name);
						covered |= flag;
					}
				}
				if (covered == bits && parts.Count > 0)
				{
					return string.Join(", ", parts.ToArray());
				}
			}
			// An undefined value: its number, as Enum.ToString gives it.
			return value.ToString();
		}

		private static ulong ToUInt64(object enumValue)
		{
			object raw = Convert.ChangeType(enumValue, Enum.GetUnderlyingType(enumValue.GetType()), CultureInfo.InvariantCulture);
			switch (Type.GetTypeCode(raw.GetType()))
			{
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
					return unchecked((ulong)Convert.ToInt64(raw, CultureInfo.InvariantCulture));
				default:
					return Convert.ToUInt64(raw, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>Reads an enum from its name, [JsonName], number text, or "A, B" for flags.</summary>
		public static object ParseEnum(Type enumType, string text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return Enum.ToObject(enumType, 0);
			}
			var names = enumReadCache.GetOrAdd(enumType, t =>
			{
				var map = new Dictionary<string, object>(StringComparer.Ordinal);
				foreach (FieldInfo field in t.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					object v = field.GetValue(null);
					map[field.Name] = v;
					string jsonName = GetJsonName(field);
					if (jsonName != null)
					{
						map[jsonName] = v;
					}
				}
				return map;
			});

			ulong bits = 0;
			foreach (string rawPart in text.Split(','))
			{
				string part = rawPart.Trim();
				object v;
				if (!names.TryGetValue(part, out v))
				{
					if (!Enum.TryParse(enumType, part, true, out v))
					{
						throw new JsonTypeCoercionException(string.Format("Requested value '{0}' was not found in {1}.", part, enumType.FullName));
					}
				}
				bits |= ToUInt64(v);
			}
			return Enum.ToObject(enumType, bits);
		}

		// ---------------------------------------------------------------- collections

		/// <summary>T for a type implementing IEnumerable&lt;T&gt; (arrays included), else null.</summary>
		public static Type GetEnumerableElementType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetElementType();
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
			{
				return type.GetGenericArguments()[0];
			}
			foreach (Type iface in type.GetInterfaces())
			{
				if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					return iface.GetGenericArguments()[0];
				}
			}
			return null;
		}

		/// <summary>K and V for a type implementing IDictionary&lt;K,V&gt; or IReadOnlyDictionary&lt;K,V&gt;.</summary>
		public static bool TryGetDictionaryTypes(Type type, out Type keyType, out Type valueType)
		{
			foreach (Type candidate in Enumerate(type))
			{
				if (candidate.IsGenericType)
				{
					Type def = candidate.GetGenericTypeDefinition();
					if (def == typeof(IDictionary<,>) || def == typeof(IReadOnlyDictionary<,>))
					{
						Type[] args = candidate.GetGenericArguments();
						keyType = args[0];
						valueType = args[1];
						return true;
					}
				}
			}
			keyType = null;
			valueType = null;
			return false;
		}

		private static IEnumerable<Type> Enumerate(Type type)
		{
			yield return type;
			foreach (Type iface in type.GetInterfaces())
			{
				yield return iface;
			}
		}

		public static bool IsDictionaryType(Type type)
		{
			Type k, v;
			return typeof(IDictionary).IsAssignableFrom(type) || TryGetDictionaryTypes(type, out k, out v);
		}

		// ---------------------------------------------------------------- type hints

		public static string GetTypeHint(Type type)
		{
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		/// <summary>
		/// Finds a type from an assembly-qualified or full name (searching every loaded assembly),
		/// or, failing that, from a class-level [JsonName]. Null when nothing matches.
		/// </summary>
		public static Type ResolveType(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return null;
			}
			Type cached;
			if (typeNameCache.TryGetValue(name, out cached))
			{
				return cached;
			}
			Type found = FindType(name.Trim());
			if (found != null)
			{
				typeNameCache[name] = found;
			}
			return found;
		}

		private static Type FindType(string name)
		{
			Type type = null;
			try
			{
				type = Type.GetType(name, false);
			}
			catch (Exception)
			{
				type = null;
			}
			if (type != null)
			{
				return type;
			}

			string fullName = StripAssemblyName(name);
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in assemblies)
			{
				try
				{
					type = assembly.GetType(fullName, false);
				}
				catch (Exception)
				{
					type = null;
				}
				if (type != null)
				{
					return type;
				}
			}

			// Last resort: a class marked [JsonName(name)].
			foreach (Assembly assembly in assemblies)
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					types = ex.Types;
				}
				catch (Exception)
				{
					continue;
				}
				foreach (Type candidate in types)
				{
					if (candidate == null || !candidate.IsClass && !candidate.IsValueType)
					{
						continue;
					}
					JsonNameAttribute attribute;
					try
					{
						attribute = candidate.GetCustomAttribute<JsonNameAttribute>(false);
					}
					catch (Exception)
					{
						continue;
					}
					if (attribute != null && string.Equals(attribute.Name, fullName, StringComparison.Ordinal))
					{
						return candidate;
					}
				}
			}
			return null;
		}

		/// <summary>"Ns.Type, Assembly, Version=..." gives "Ns.Type"; generic argument brackets are kept.</summary>
		private static string StripAssemblyName(string name)
		{
			int depth = 0;
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if (c == '[')
				{
					depth++;
				}
				else if (c == ']')
				{
					depth--;
				}
				else if (c == ',' && depth == 0)
				{
					return name.Substring(0, i).Trim();
				}
			}
			return name;
		}

		// ---------------------------------------------------------------- instances

		public static object CreateInstance(Type type)
		{
			if (type.IsAbstract || type.IsInterface)
			{
				throw new JsonTypeCoercionException(string.Format("Cannot create an instance of abstract type or interface {0}.", type.FullName));
			}
			// JsonFx 1.x needs a public parameterless constructor and throws
			// JsonTypeCoercionException without one. This stub also uses non-public constructors,
			// and when a type has none it returns an uninitialized object instead of throwing.
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				// No parameterless constructor: fields start at their defaults and initialisers do
				// not run.
				return RuntimeHelpers.GetUninitializedObject(type);
			}
			catch (TargetInvocationException ex) when (ex.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}
	}
}
