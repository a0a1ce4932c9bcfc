// Stand-in for the JsonFx.Json 1.x library, handing on to Newtonsoft.Json.
namespace JsonFx.Json
{
	public class JsonReaderSettings
	{
		/// <summary>
		/// Name of the JSON member that names the .NET type of an object ("Namespace.Type, Assembly"
		/// or a full name). Null or empty: type hints are not looked at.
		/// </summary>
		public string TypeHintName { get; set; }

		/// <summary>
		/// Kept for source compatibility. The parser (Newtonsoft) always accepts unquoted keys.
		/// </summary>
		public bool AllowUnquotedObjectKeys { get; set; }

		/// <summary>
		/// When true (the default) a JSON null read into a non-nullable value type gives its
		/// default value; when false it throws JsonTypeCoercionException.
		/// </summary>
		public bool AllowNullValueTypes { get; set; } = true;
	}
}
