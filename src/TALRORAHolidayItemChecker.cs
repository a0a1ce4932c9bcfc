/*
 * Reports whether a gift item is unlocked, using the user's booster XML read once at construction.
 * An item counts only when some booster whose AvailableAfterLevel equals the player's last
 * unlocked node id maps to that item id through BoosterData.BoosterDict. Boosters from earlier
 * levels do not match.
 */
using System.Collections.Generic;
using System.Linq;

public class TALRORAHolidayItemChecker : IUnlockedItemChecker
{
	private BoosterData boosterData;

	/// <summary>
	/// Loaded once, so later changes to the user file are not seen by this instance.
	/// </summary>
	public TALRORAHolidayItemChecker()
	{
		boosterData = Load();
	}

	public bool IsItemUnlocked(string itemID)
	{
		int lastUnlockedNodeId = UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false);
		List<Booster> boostersAvailableAfterLevel = GetBoostersAvailableAfterLevel(lastUnlockedNodeId);
		if (boostersAvailableAfterLevel.FirstOrDefault((Booster b) => BoosterData.BoosterDict.ContainsKey(b.BoosterType) && BoosterData.BoosterDict[b.BoosterType] == itemID) != null)
		{
			return true;
		}
		return false;
	}

	private BoosterData Load()
	{
		string data = FileManager.LoadUserFile("BoosterData.xml");
		if (data != string.Empty)
		{
			BoosterData result = XML.DeserializeObject<BoosterData>(data);
			return result;
		}
		return null;
	}

	private List<Booster> GetBoostersAvailableAfterLevel(int levelId)
	{
		return boosterData.Boosters.FindAll((Booster b) => b.AvailableAfterLevel == levelId);
	}
}
