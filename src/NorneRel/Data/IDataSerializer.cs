/*
 * Converts objects to strings and back, untyped, by a runtime Type, or by a generic type
 * parameter.
 */
using System;

namespace NorneRel.Data
{
	public interface IDataSerializer
	{
		string Serialize(object data);
		object Deserialize(string dataString);
        object Deserialize(string dataString, Type type);
        T Deserialize<T>(string dataString);
	}
}
