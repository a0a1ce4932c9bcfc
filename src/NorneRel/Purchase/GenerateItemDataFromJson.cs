/*
 * Builds the store item list from the JSON array in the Resources text asset named ItemDataList.
 */
using System;
using System.Collections.Generic;
using NorneRel.Purchase;
using JsonFx.Json;
using UnityEngine;



namespace NorneRel.Purchase
{

	public class GenerateItemDataFromJson : IItemDataGenerator
	{
		/// <summary>
		/// Identity conversion that only upcasts each ItemData to IItemData for ConvertAll.
		/// </summary>
		static Converter<ItemData, IItemData> ICONVERTER = input => input;

		public GenerateItemDataFromJson ()
		{
		}


		public List<IItemData> GenerateItemList ()
		{
			TextAsset jsonTextAsset = Resources.Load<TextAsset> ("ItemDataList");
			string json = jsonTextAsset.text;
			List<ItemData> itemDataList = new List<ItemData>(JsonReader.Deserialize<ItemData[]>(json));
			return itemDataList.ConvertAll<IItemData>(ICONVERTER);
		}
	}

}
