// Stand-in for the JsonFx.Json 1.x library, handing on to Newtonsoft.Json.
using System;

namespace JsonFx.Json
{
	/// <summary>Thrown when an object graph cannot be written (e.g. MaxDepth exceeded).</summary>
	public class JsonSerializationException : InvalidOperationException
	{
		public JsonSerializationException(string message) : base(message) { }
		public JsonSerializationException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>Thrown when the input text is not valid JSON. Index is the character position, or -1.</summary>
	public class JsonDeserializationException : JsonSerializationException
	{

		public JsonDeserializationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>Thrown when a JSON value cannot be turned into the requested .NET type.</summary>
	public class JsonTypeCoercionException : ArgumentException
	{
		public JsonTypeCoercionException(string message) : base(message) { }
		public JsonTypeCoercionException(string message, Exception innerException) : base(message, innerException) { }
	}
}
