/*
 * Turns campaign parameters into a shop offer item and, during construction, replaces the matching
 * offer slot in the shop config manager. productSlotID and productID are required. purchaseLimit,
 * timeLimit and visualSettings are applied only when present.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
public class ShopOfferResponse : GameParametersResponse
{
    public ShopOfferResponse(Dictionary<string, object> dictionary)
        : base(dictionary)
    {
        var offerMessage = new ShopConfigData.OfferItem();
        // Convert.ToInt32 accepts numeric or numeric-string values and throws OverflowException
        // outside int range.
        offerMessage.ProductSlotId = System.Convert.ToInt32(this.parameters["productSlotID"]);
        offerMessage.ProductId = this.parameters["productID"].ToString();
        if(this.parameters.ContainsKey("purchaseLimit"))
        {
            offerMessage.PurchaseLimit = System.Convert.ToInt32(this.parameters["purchaseLimit"]);
        }

        if(this.parameters.ContainsKey("timeLimit"))
        {
            offerMessage.TimeLimit = System.Convert.ToInt32(this.parameters["timeLimit"]);
        }
        if(this.parameters.ContainsKey("visualSettings"))
        {
            // The value's ToString must give JSON array text, which phaseJSONToVisual deserializes
            // again.
            offerMessage.VisualSettings = phaseJSONToVisual(this.parameters["visualSettings"].ToString());
        }
        ShopConfigManager.GetInstance().ReplaceOfferSlot(offerMessage);

        
    }


    private List<ShopConfigData.VisualSetting> phaseJSONToVisual(string json)
    {
        var visualList = JsonReader.Deserialize(json, typeof(List<ShopConfigData.VisualSetting>)) as object[];

        // Elements that are not VisualSetting become null entries through the as cast.
        var returnList = visualList.Select(item => item as ShopConfigData.VisualSetting).ToList();
        return returnList;

    }
}
