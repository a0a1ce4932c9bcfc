/*
 * Sends one purchase-verification request and reduces the reply to three flags: whether the
 * request succeeded, whether the purchase was valid, and whether the backend reported a duplicate
 * payment. The args fill the placeholders in the PurchaseVerify URL.
 */
using System;
using System.Collections.Generic;

internal class PurchaseTransactionSaver
{
    private readonly string json;
    private readonly Action<bool, bool, bool> callback;
    private IBackendHandler backendHandler;
    string ServerCallURL;
    IWWW2_HttpMethod httpMethod;
    string[] args;

    public PurchaseTransactionSaver(IBackendHandler backendHandler, string json, Action<bool, bool, bool> callback, IWWW2_HttpMethod httpMethod, params string[] args)
    {
        this.backendHandler = backendHandler;
        // Every occurrence of the text null in the body, such as a field serialized as null,
        // becomes the user item ID.
        this.json = json.Replace("null", backendHandler.GetUserItemID());
        this.callback = callback;
        this.httpMethod = httpMethod;
        this.args = args;
        // An empty array keeps string.Format from receiving null when no arguments are given.
        if (this.args == null)
            this.args = new string[0];
        ServerCallURL = BackendURL.PurchaseVerify;
    }

    public void saveToServer()
    {
        backendHandler.MakeBackendRequest(string.Format(ServerCallURL, args), backendCallback, json, httpMethod);
    }

    void backendCallback(BackendResult result)
    {
        bool success = result.Success;
        bool verified = false;
        bool duplicate = false;

        if (success)
        {
            PurchaseVerificationResponse response = JsonFx.Json.JsonReader.Deserialize<PurchaseVerificationResponse>(result.Body);
            verified = response.valid;
        }
        else
        {
            // Error bodies may be nested under response; for example,
            // {"response":{"error":"duplicatePayment"}} gives (false, false, true).
            var errorBody = (Dictionary<string, object>)JsonFx.Json.JsonReader.Deserialize(result.Body);
            if (errorBody != null)
            {
                if (errorBody.ContainsKey("response"))
                    errorBody = (Dictionary<string, object>)errorBody["response"];

                if (errorBody.ContainsKey("error") && errorBody["error"].ToString().Equals("duplicatePayment"))
                    duplicate = true;
            }
        }

        callback(success, verified, duplicate);
    }
}
