/*
 * A model that converts to and from a string and can fill in default data.
 */
namespace NorneRel.Data
{
	public interface IDataModel
	{
		string Serialize();
	    void Deserialize(string dataString);
		void GenerateDefaultData();
	}
}
