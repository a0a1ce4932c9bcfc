// Stand-in for the JsonFx.Json 1.x library, handing on to Newtonsoft.Json.
using System;

namespace JsonFx.Json
{
	/// <summary>Custom writer for values of type T; it writes through writer.Write(...).</summary>
	public delegate void WriteDelegate<T>(JsonWriter writer, T value);

	public class JsonWriterSettings
	{
		private int maxDepth = 25;

		/// <summary>Indented output (one member or item per line).</summary>
		public bool PrettyPrint { get; set; }

		/// <summary>One indent level when PrettyPrint is on.</summary>
		public string Tab { get; set; } = "\t";

		/// <summary>Line break used when PrettyPrint is on.</summary>
		public string NewLine { get; set; } = Environment.NewLine;

		/// <summary>Nesting limit; deeper graphs (or cycles) throw JsonSerializationException.</summary>
		public int MaxDepth
		{
			get { return this.maxDepth; }
			set { this.maxDepth = value < 1 ? 1 : value; }
		}

		/// <summary>
		/// When set, objects whose runtime type differs from the declared type (top-level objects
		/// always) get this member first, holding "Full.Type.Name, AssemblyName".
		/// </summary>
		public string TypeHintName { get; set; }

		/// <summary>When set, every DateTime is written by this delegate instead of as ISO-8601.</summary>
		public WriteDelegate<DateTime> DateTimeSerializer { get; set; }
	}
}
