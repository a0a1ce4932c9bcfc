/*
 * Holds the game's tunable settings, loaded from the app file GameConfig.xml into the static inst
 * by LoadGameConfig. Field initializers act as defaults for any element the XML leaves out.
 * LoadGameConfig must run before GetScoreMultiply is called on any object, since that method reads
 * inst's list rather than its own.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class GameConfig
{
	/// <summary>
	/// One score threshold: multiply applies to any length at or above this entry's length, until a
	/// higher entry takes over.
	/// </summary>
	public class ScoreMultiplyConfig
	{
		public int length;

		public float multiply;
	}

	[XmlIgnore]
	public static GameConfig inst;

	[XmlIgnore]
	public static bool forceCopy = true;

	public int HeartSlot = 5;

	public int ExtraTicketSlot = 8;

	public float GetGoldTextTime = 1f;

	public float GetGoldTextDelay = 0.5f;

	public float GetGoldCallbackDelay = 1f;

	public List<ScoreMultiplyConfig> ScoreMultiplier;

	public bool IsForceCombine;

	public int[] GoldSale = new int[5]
	{
		10,
		55,
		315,
		700,
		1200
	};

	public int TicketSale = 100;

	/// <summary>
	/// Indexed by 3 minus the map pieces still needed; see GetMapPiecePrice.
	/// </summary>
	public int[] PassportSale = new int[4]
	{
		8,
		6,
		3,
		0
	};

	public float DestroyPercentToSpawnBall = 0.25f;

	public float StaticAdsRemainingTime = 2f;

	public float StaticAdsContinueTime = 6f;

	public float EndGameDelay = 1f;

	public string StaticAdsAndroidUrl = "https://play.google.com/store/apps/details?id=ppl.unity.JuiceCubesBeta";

	public string StaticAdsiPhoneUrl = "https://itunes.apple.com/app/id648251086";

	public string StaticAdsAMSUrl = "http://www.amazon.com/Studio-Games-Juice-Cubes/dp/B00HEFEDAM/ref=br_lf_m_u982hrt9degq6gh_ttl?ie=UTF8&s=mobile-apps";

	public string StaticCrossPromoAdsAndroidUrl = "https://play.google.com/store/apps/details?id=ppl.unity.jewelcubes";

	public string StaticCrossPromoiPhoneUrl = "https://itunes.apple.com/au/app/jewel-cubes/id917603026";

	public string StaticCrossPromoAMSUrl = "http://www.amazon.com/Studio-Games-Juice-Cubes/dp/B00HEFEDAM";

	public string StaticCrossPromoWebUrl = "https://www.facebook.com/games/jewelcubes";

	public string FacebookUrl = "https://www.facebook.com/JuiceCubes";

	public string FacebookID = "fb://page/825026194180764";

	public string EULAAndroidUrl = "http://cloud.publisher.example/link/redirect/?d=android&p=jcs&a=full&v=[VERSION]&t=eula&r=game&c=googleplay";

	public string EULAiPhoneUrl = "http://cloud.publisher.example/link/redirect/?d=iphone&p=jcs&a=full&v=[VERSION]&t=eula&r=game&c=publisher";

	public string PivacyAndroidUrl = "http://www.studio.example/Privacy";

	public string PivacyiPhoneUrl = "http://www.studio.example/Privacy";

	public string SupportUrl = "support+TALRORA@studio.example";

	public int FacebookProfileSize = 100;

	public int FacebookProfilePicUpdateInterval = 24;

	public int FriendProgressRefreshTime = 10;

	public int FriendScoreRefreshTime = 10;

	public float Timeout = 20f;

	public float DelayToCheckPurchaseStatus = 30f;

	public string AllowedPriceChars = string.Empty;

	public int DefaultMinimumCubesForCreateBomb = 4;

	public int CostForFiveExtraMoves = 9;

	public int CostPerHeartRefill = 2;

	public int SentHeartToFriendCountDown = 30;

	public static void LoadGameConfig()
	{
		string xml = FileManager.LoadAppFile("GameConfig.xml");
		inst = XML.DeserializeObject<GameConfig>(xml);
		// Sorting by length ascending lets GetScoreMultiply stop at the first entry that is too
		// long.
		inst.ScoreMultiplier.Sort((ScoreMultiplyConfig a, ScoreMultiplyConfig b) => a.length.CompareTo(b.length));
	}

	/// <summary>
	/// Returns the multiply of the last sorted entry whose length is at most the given length, or 1
	/// if none qualifies. With entries (3, 1.5) and (5, 2): length 2 gives 1, length 4 gives 1.5,
	/// length 7 gives 2.
	/// </summary>
	public float GetScoreMultiply(int length)
	{
		float result = 1f;
		foreach (ScoreMultiplyConfig item in inst.ScoreMultiplier)
		{
			if (item.length <= length)
			{
				result = item.multiply;
				continue;
			}
			break;
		}
		return result;
	}

	public int GetMapPiecePrice(int mapPieceNeeded)
	{
		if (mapPieceNeeded <= 0)
		{
			return 0;
		}
		// Needing 1 piece gives index 2 (price 3 by default), needing 3 gives index 0 (8). Needing
		// more than 3 is clamped to index 0.
		int num = 3 - mapPieceNeeded;
		if (num < 0)
		{
			num = 0;
		}
		return PassportSale[num];
	}

	public string GetSupportURL()
	{
		return SupportUrl;
	}

	/// <summary>
	/// These getters return only the Android fields; the iPhone and Amazon variants are never
	/// chosen here.
	/// </summary>
	public string GetStaticAdsURL()
	{
		return StaticAdsAndroidUrl;
	}

	public string GetStaticCrossPromoAdsURL()
	{
		return StaticCrossPromoAdsAndroidUrl;
	}

	public string GetStaticPolicyURL()
	{
		return PivacyAndroidUrl;
	}

	public string GetStaticEulaURL()
	{
		return EULAAndroidUrl;
	}
}
