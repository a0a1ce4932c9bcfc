/*
 * Holds a user item ID and a product ID, and JsonFx serializes them to JSON by field name.
 */
using JsonFx.Json;

public class FacebookOrderRequest : IJsonSerializable{
	public int userItemId;
	public string productId;

	public FacebookOrderRequest(int userItemId, string productId)
	{
		this.userItemId = userItemId;
		this.productId = productId;
	}

	public string ToJson() {
		return JsonWriter.Serialize (this);
	}
}
