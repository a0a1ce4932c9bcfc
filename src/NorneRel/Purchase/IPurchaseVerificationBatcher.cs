/*
 * Collects purchase transactions for verification through the backend handler given to Init,
 * reporting each result as a string event and raising BatchingComplete separately. args defaults
 * to null.
 */
using System;

namespace NorneRel.Purchase
{
    public interface IPurchaseVerificationBatcher
    {
        event Action<string> VerificationComplete;
        event Action<string> VerificationFailed;
        event Action BatchingComplete;

        void Init(IBackendHandler backendHandler);
        void AddPurchaseTransaction(string url, string productId, string verificationBody, IWWW2_HttpMethod httpMethod, string[] args = null);
    }
}
