/// <summary>Marks an achievement kind (see AbstractAchievement).</summary>
public interface IAchievementType
{
}

/// <summary>Says whether the player has unlocked an item, by its gift id.</summary>
public interface IUnlockedItemChecker
{
	bool IsItemUnlocked(string itemID);
}

/// <summary>Draws a lotto result and says how long the player waits to see it.</summary>
public interface ILottoGenerator
{
	bool GetLottoResult();
	double WaitingTimeInHour();
}
