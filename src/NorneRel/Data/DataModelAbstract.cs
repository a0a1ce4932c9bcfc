/*
 * Wraps one Data value that round-trips through the shared serializer. Null Data serializes to an
 * empty string, and a null or empty string deserializes by calling GenerateDefaultData, which
 * throws here unless a subclass overrides it.
 */
using System;

namespace NorneRel.Data
{
	public class DataModelAbstract<T> : IDataModel
	{
		public T Data { get; set; }
	
		public DataModelAbstract()
		{
		}

		public virtual string Serialize()
		{
			if(this.Data == null)
			{
				return string.Empty;
			}
			
			IDataSerializer serializer = DataSerializer.GetSerializer();
			return serializer.Serialize(this.Data);
		}

		public virtual void Deserialize(string dataString)
		{
			// An empty input never reaches the serializer, so loading blank saved data relies on
			// the subclass's default-data override.
			if(string.IsNullOrEmpty(dataString))
			{
				GenerateDefaultData();
				return;
			}
			
			IDataSerializer serializer = DataSerializer.GetSerializer();
			this.Data = serializer.Deserialize<T>(dataString);
		}

		public virtual void GenerateDefaultData()
		{
			throw new NotImplementedException();
		}
	}
}
