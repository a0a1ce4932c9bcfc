/*
 * Builds the JSON body for a Facebook purchase. Store-side identifiers come from the constructor
 * arguments, and amount, quantity, currency and userId are copied from an ExtraPurchaseData, which
 * must not be null. The public field names, including payment_id and signed_request, are the JSON
 * keys that JsonWriter writes.
 */
using JsonFx.Json;

public class FacebookPurchaseData : IJsonSerializable
{
    public string payment_id;
    public string game;
    public string userItemId;
    public string productId;
    public string signed_request;
    public double amount;
    public int quantity;
    public string currency;
    public string userId;

    public FacebookPurchaseData(
        string paymentId,
        string game,
        string userItemId,
        string productId,
        string signedRequest,
        ExtraPurchaseData purchaseData
        )
    {
        this.game = game;
        this.payment_id = paymentId;
        this.userItemId = userItemId;
        this.productId = productId;
        this.signed_request = signedRequest;
        this.amount = purchaseData.amount;
        this.quantity = purchaseData.quantity;
        this.currency = purchaseData.currency;
        this.userId = purchaseData.userId;
    }

    public string ToJson()
    {
        return JsonWriter.Serialize(this);
    }
}
