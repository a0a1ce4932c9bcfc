
/*
 * One key-value operation that can also render itself as a JSONObject.
 */
namespace NorneRel.Data
{
	public interface IOperationRequest
	{
		string GetKey();
		string GetValue();
        JSONObject ToJSONObject();
	}
}
