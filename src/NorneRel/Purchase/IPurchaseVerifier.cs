/*
 * Verifies a purchase by product id with optional extra arguments, reporting success or failure as
 * string events.
 */
using System;

namespace NorneRel.Purchase
{
    public interface IPurchaseVerifier
    {
        event Action<string> VerifyComplete;
        event Action<string> VerifyFailed;

        void VerifyPurchase(string productId, params object[] args);
    }
}
