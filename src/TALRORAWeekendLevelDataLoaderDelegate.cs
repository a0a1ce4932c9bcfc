/*
 * Loads the weekend level pack from the bundled XML and returns it as base LevelData. Returns null
 * when the file is empty or no list results.
 */
using System.Collections.Generic;

public class TALRORAWeekendLevelDataLoaderDelegate
{
	public static List<LevelData> LoadLevelDataPack()
	{
		string text = FileManager.LoadAppFile("LevelData/Weekend/LevelDataPack.xml");
		if (text != string.Empty)
		{
			List<TALRORALevelData> list = XML.DeserializeObject<List<TALRORALevelData>>(text);
			if (list != null)
			{
				foreach (TALRORALevelData item in list)
				{
					// Levels still at -1 get 2 for tile or area limits; time-limited levels keep
					// -1.
					if (item.moveLimitationConfig == -1)
					{
						if (item.moveLimitation == TALRORALevelData.LIMITATION_CONSTRAINT.TileLimitation)
						{
							item.moveLimitationConfig = 2;
						}
						else if (item.moveLimitation == TALRORALevelData.LIMITATION_CONSTRAINT.AreaLimitation)
						{
							item.moveLimitationConfig = 2;
						}
					}
				}
				return list.ConvertAll((TALRORALevelData m) => (LevelData)m);
			}
		}
		return null;
	}
}
