/*
 * Holds the queue of gift changes as two lists, one for additions and one for uses. Each entry is
 * a gift type with an optional level number, and JsonFx serializes the whole object to JSON.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using JsonFx.Json;

public class GiftTransactionList : IUserData, IJsonSerializable
{
    public List<GiftTransaction> addGifts;
    public List<GiftTransaction> useGifts;

    /// <summary>
    /// Requires both lists to be non-null, for example after GenerateDefaultData, since it reads
    /// them without a check.
    /// </summary>
    public bool IsEmpty {
        get {
            return addGifts.Count == 0 && useGifts.Count == 0;
        }
    }

    public string ToJson ()
    {
        string json = JsonWriter.Serialize (this);
        return json;
    }

    public void GenerateDefaultData ()
    {
        addGifts = new List<GiftTransaction> ();
        useGifts = new List<GiftTransaction> ();
    }

    /// <summary>
    /// Appends the other object's entries after this one's, keeping their order and without
    /// removing duplicates. The argument is left unchanged.
    /// </summary>
    public void MergeWith (GiftTransactionList oldGiftTransection)
    {
        addGifts.AddRange (oldGiftTransection.addGifts);
        useGifts.AddRange (oldGiftTransection.useGifts);
    }

    public void CreateAddGift (string giftType, int? levelId = null)
    {
        GiftTransaction gift = new GiftTransaction {
            giftType = giftType,
            levelNumber = levelId
        };

        addGifts.Add (gift);
    }

    public void CreateUseGift (string giftType, int? levelId = null)
    {
        GiftTransaction gift = new GiftTransaction {
            giftType = giftType,
            levelNumber = levelId
        };

        useGifts.Add (gift);
    }
}

public class GiftTransaction
{
    public int? levelNumber = null; // an element: XmlSerializer takes no nullable attribute
    [XmlAttribute]
    public string giftType;
}
