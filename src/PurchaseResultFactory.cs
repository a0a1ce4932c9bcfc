/*
 * Builds PurchaseResult values for the three outcomes; only the success result carries the gold
 * item, so error and cancel results leave goldItem unset.
 */
using UnityEngine;

public class PurchaseResultFactory
{
    public static PurchaseResult CreateSuccess(IGoldItem goldItem)
    {
        PurchaseResult result = new PurchaseResult
        {
            status = PurchaseStatus.SUCCESS,
            goldItem = goldItem
        };
        return result;
    }

    public static PurchaseResult CreateError()
    {
        PurchaseResult result = new PurchaseResult
        {
            status = PurchaseStatus.ERROR
        };

        return result;
    }

    public static PurchaseResult CreateCanceled()
    {
        PurchaseResult result = new PurchaseResult
        {
            status = PurchaseStatus.CANCELED
        };
        return result;
    }
}
