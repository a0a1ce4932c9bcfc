using UnityEngine;

/// <summary>
/// Extra purchase data, this is needed to report the transaction and marketing data from the client.
/// NOTE: UserId must not be the same to LTV dashboard's full userId(string concatenation of userVia3rdParty and userVia5calls)
/// </summary>
public class ExtraPurchaseData  {
    public double amount;
    public int quantity;
    public string currency;
    public string userId;
    public string unityDeviceId;

    /// <summary>
    /// The amount is the real product price, not a discounted quickpay price.
    /// </summary>
    public ExtraPurchaseData(double price, int quanity, string currencyId, string userId, string unityDeviceId)
    {
        this.amount = price;
        this.quantity = quanity;
        currency = currencyId;
        this.userId = userId;
        this.unityDeviceId = unityDeviceId;
    }
}
