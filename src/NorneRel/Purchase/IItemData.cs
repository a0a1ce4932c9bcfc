/*
 * A store item carrying both an ItemKey and a separate IAPKey, plus quantity, default price and
 * consumability.
 */
namespace NorneRel.Purchase
{
    public interface IItemData
    {
        string Name { get; }
        int Quantity { get; }
        string ItemKey { get; }
        string IAPKey { get; }
        double DefaultPrice { get; }
        bool IsConsumable { get; }
    }
}
