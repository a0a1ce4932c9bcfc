/*
 * One queued gold operation: the JSON body, its type, the HTTP method and URL arguments, plus an
 * optional verify callback. The public fields and the parameterless constructor suit XML
 * serialization, and onVerify is excluded from it.
 */
using System;
using System.Xml.Serialization;

public class GoldTransaction
{
    public GoldTransactionType TransactionType;
    public string Json;
    public string[] args;
    public IWWW2_HttpMethod httpMethod;

    [XmlIgnore]
    public Action<bool> onVerify;

    public GoldTransaction()
    {
    }

    public GoldTransaction(string JSON, GoldTransactionType transactionType = GoldTransactionType.SpendGold, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.POST, string[] args = null, Action<bool> onVerify = null)
    {
        this.args = args;
        this.httpMethod = httpMethod;
        Json = JSON;
        TransactionType = transactionType;
        this.onVerify = onVerify;
    }
}
