/*
 * Looks up an int gold amount for a store product id.
 */
namespace NorneRel.Gold
{
    public interface IGoldProductListing
    {
        int GetGoldFromProductId(string productId);
    }
}
