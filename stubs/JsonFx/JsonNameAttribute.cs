// Stand-in for the JsonFx.Json 1.x library, handing on to Newtonsoft.Json.
using System;

namespace JsonFx.Json
{
	/// <summary>
	/// Gives a field, property or enum value the name it has in JSON. On a class it is accepted
	/// and kept (a type hint naming it resolves to the class), but does not change the output.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class JsonNameAttribute : Attribute
	{

		public JsonNameAttribute(string jsonName)
		{
			this.Name = jsonName;
		}

		public string Name { get; set; }
	}
}
