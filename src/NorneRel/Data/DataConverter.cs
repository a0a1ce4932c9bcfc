using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using JsonFx.Json;
using UnityEngine;

namespace NorneRel.Data {
	/// <summary>
	/// A JsonFx or C# Attribute Field used to determine the visibility of the field to the REST Server.
	/// This attribute is not applied to any non-public fields.
	/// </summary>
	public class DataScope : System.Attribute {
		private Scope _scope;
		public DataScope(Scope accessScope) { 
			_scope = accessScope;
		}
		public Scope scope {
			get { return _scope; } 
		}
	}

	/// <summary>
	/// Utility functions for converting To and From Json.
	/// </summary>
	public class ConverterUtility {
		public enum ConvertType {
			PRIMITIVE,
			ARRAY,
			LIST,
			DICTIONARY,
			OBJECT
		}
		
//tricky because of the string array vs delimited string
		static char ob = '{';
		static char cb = '}';

		private const char OLD_ARRAY_DELIMIETER = '|';
		private const char NEW_ARRAY_DELIMIETER = ',';

		/// <summary>
		/// This is the delimiter in the path structure.  Update only the array part of the Path
		/// </summary>
		private const char MEMBER_DELIMITER = '-';
		
		/// <summary>
		/// Utility functions for converting To and From Json.
		/// </summary>
		public ConverterUtility() {
		}
		
		/// <summary>
		/// Creates the key.
		/// </summary>
		/// <returns>The key.</returns>
		/// <param name="root">Root.</param>
		/// <param name="name">Name.</param>
		public static string CreateKey(string root, string name) { 
			// Example: CreateKey("player", "level") gives "player-level".
			return root + MEMBER_DELIMITER + name;
		}
		
		/// <summary>
		/// Gets the scope of the field.
		/// </summary>
		/// <returns>The scope if set, otherwise default scope.</returns>
		/// <param name="field">The field to retrieve the scope.</param>
		/// <param name="defaultScope">The default Scope.</param>
		public static Scope GetScope(FieldInfo field, Scope defaultScope) { 
			// Only the first DataScope found is used; inherit is true, so an attribute declared on
			// a base member also counts.
			object[] attributes = field.GetCustomAttributes(typeof(DataScope), true);
			if(attributes != null && attributes.Length > 0) {
				return (attributes[0] as DataScope).scope;
			}
			return defaultScope;
		}
		
		/// <summary>
		/// Gets the scope of the T.
		/// </summary>
		/// <returns>The scope if set, otherwise default scope.</returns>
		/// <param name="type">The type to retrieve the scope.</param>
		/// <param name="defaultScope">The default Scope.</param>
		public static Scope GetScope(Type type, Scope defaultScope) { 
			object[] attributes = type.GetCustomAttributes(typeof(DataScope), true);
			if(attributes != null && attributes.Length > 0) {
				return (attributes[0] as DataScope).scope;
			}
			return defaultScope;
		}
		
		/// <summary>
		/// Joins with the comma delimiter with member first, so the result carries a trailing comma
		/// when result is empty.
		/// </summary>
		public static string ConcatMember(string member, string result) {
			return member + NEW_ARRAY_DELIMIETER + result;			
		}

		private static string[] SplitJsonArray(string value) {
			// Trim removes every leading and trailing bracket, not just one pair, so "[[1]]"
			// becomes "1".
			value = value.Trim('[', ']');
			
			if(string.IsNullOrEmpty(value)) {
				return new string[] {};
			}
			
			// The lookbehind splits only on commas that directly follow a closing brace, keeping
			// each object's own braces; commas inside nested objects after "}" are split too.
			return Regex.Split(value, "(?<=\\}),");

		}

		private static string[] SplitJsonArrayManually(string value) {
			string trimmedValue = value.Trim('[', ']');

			if(string.IsNullOrEmpty(trimmedValue)) {
				return new string[] {};
			}

			// Arrays of plain values have no nesting to track, so a comma split is enough; quoted
			// strings containing commas would still be cut apart.
			if(!trimmedValue.StartsWith("{")) {
				return trimmedValue.Split(NEW_ARRAY_DELIMIETER);
			}

			List<string> result = new List<string>();

			char curChar = trimmedValue[0];
			int sliceStart = 0;
			int objectDepth = 1;

			// Scans from the character after the opening brace, so objectDepth starts at 1 for the
			// object that begins at index 0.
			for(int i=1; i<trimmedValue.Length; i++) { 
				curChar = trimmedValue[i];

				if(curChar == ob) {
					objectDepth++;
				}
				else if(curChar == cb) {
					objectDepth--;

					// Depth back at zero means the current top-level object is closed; the slice
					// spans sliceStart through this brace inclusive.
					if(objectDepth <= 0) {
												
						// Example: in "{a},{b}" the first close is at i=2, giving Substring(0, 3)
						// == "{a}"; the next slice starts at i=4.
						string slice = trimmedValue.Substring(sliceStart, i-sliceStart + 1);

						result.Add(slice);

						// Jump to end of current Slice if not end of string.
						int next = trimmedValue.IndexOf(ob, i + 1);
						if(next > i) {
							i = next;
							objectDepth = 1;
							sliceStart = i;
						}
						else {
							break;
						}
					}
				}
			}

			return result.ToArray();
		}
		
		/// <summary>
		/// Split string and create array.
		/// </summary>
		/// <param name="value">String to split.</param>
		public static string[] Split(string value) {

			// Text starting with "[" is treated as the comma-delimited JSON form; anything else as
			// the pipe-delimited form. A null value throws here, before the empty check below.
			if(value.StartsWith("[")) {
				return SplitJsonArrayManually(value);
			}
			else {
				// Empty input gives an empty array instead of one empty item, which string.Split
				// would return.
				if(string.IsNullOrEmpty(value)) {
					return new string[] {};
				}
				return value.Split(OLD_ARRAY_DELIMIETER);
			}
		}
		
		/// <summary>
		/// The delimiter applies only to bracketed text; non-bracketed text always splits on the
		/// pipe.
		/// </summary>
		public static string[] Split(string value, char delimiter) {

			if(value.StartsWith("[")) {
				string trimmedValue = value.Trim('[', ']');
				if(string.IsNullOrEmpty(trimmedValue)) {
					return new string[] {};
				}
				return trimmedValue.Split(delimiter);
			}
			else {
				if(string.IsNullOrEmpty(value)) {
					return new string[] {};
				}
				return value.Split(OLD_ARRAY_DELIMIETER);
			}
		}
		
		/// <summary>
		/// Determines whether this instance is array the specified type.
		/// </summary>
		/// <returns><c>true</c> if this instance is array the specified type; otherwise, <c>false</c>.</returns>
		/// <param name="type">Type.</param>
		public static bool IsArray(System.Type type) {
			return type.IsArray;
		}

		/// <summary>
		/// Determines whether this instance is dictionary the specified type.
		/// </summary>
		/// <returns><c>true</c> if this instance is dictionary the specified type; otherwise, <c>false</c>.</returns>
		/// <param name="type">Type.</param>
		public static bool IsDictionary(System.Type type) {
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>);
		}

		/// <summary>
		/// Determines whether this instance is list the specified type.
		/// </summary>
		/// <returns><c>true</c> if this instance is list the specified type; otherwise, <c>false</c>.</returns>
		/// <param name="type">Type.</param>
		public static bool IsList(System.Type type) {
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
		}
		
		/// <summary>
		/// Determines whether this instance is primitive type.  
		/// Does not recognize collections.
		/// </summary>
		/// <returns><c>true</c> if this instance is primitive type the specified type; otherwise, <c>false</c>.</returns>
		/// <param name="type">Type.</param>
		public static bool IsPrimitive(System.Type type) {
			// DateTime and string count as primitive so they are written as single values rather
			// than walked as objects.
			return type.IsPrimitive || type.Equals(typeof(string)) || type.Equals(typeof(DateTime));
		}

		/// <summary>
		/// Gets the type of the convert.  Converts a Type to a ConvertType.
		/// </summary>
		/// <returns>The convert type.</returns>
		/// <param name="type">Type.</param>
		public static ConvertType GetConvertType(System.Type type) {
			// Order matters: string must be caught as primitive before any other test, and only
			// exact List<> and Dictionary<,> match, so subclasses and other collections fall
			// through to OBJECT.
			if(IsPrimitive(type)) { 
				return ConvertType.PRIMITIVE;
			}
			else if(IsArray(type)) {
				return ConvertType.ARRAY;
			}
			else if(IsList(type)) {
				return ConvertType.LIST;
			}
			else if(IsDictionary(type)) {
				return ConvertType.DICTIONARY;
			}
			else {
				return ConvertType.OBJECT;
			}
		}

	}
	
	public abstract class DataConverter<T> where T : new() {
		protected FieldInfo[] fieldArr;
		protected string rootName;
		protected Scope defaultScope;
		
		/// <summary>
		/// Abstract DataConverter
		/// </summary>
		/// <param name="rootName">Root name for JSON Object.</param>
		public DataConverter( string rootName ) { 
			Type type = typeof(T);
			this.rootName = rootName;
			// GetFields() with no flags returns public instance and static fields only.
			this.fieldArr = type.GetFields();
			// Types with no DataScope attribute default to PRIVATE.
			this.defaultScope = ConverterUtility.GetScope(type, Scope.PRIVATE);
		}
	}

	/// <summary>
	/// The attribute used to determine if between versions of the client, 
	/// the default property values should overwrite existing properties 
	/// that match a new server side uninitialized field.
	/// </summary>
	[AttributeUsage( AttributeTargets.Field, AllowMultiple = false)]
	public class ForceParse : System.Attribute {
		public ForceParse() {
		}
	}
}
