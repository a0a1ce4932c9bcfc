/*
 * Reads the level pack XML, fills in moveLimitationConfig for entries that lack it, and returns
 * them as LevelData, or null when the file is empty or does not deserialize.
 */
using UnityEngine;
using System.Collections.Generic;

public class TALRORALevelDataLoaderDelegate
{
	public static List<LevelData> LoadLevelDataPack()
	{	
		string xmlStr = FileManager.LoadAppFile("LevelData/LevelDataPack.xml");
		if(xmlStr != string.Empty)
		{
        	List<TALRORALevelData> talroraLevelDataList = XML.DeserializeObject<List<TALRORALevelData>>(xmlStr);
			if(talroraLevelDataList != null)
			{
				foreach(TALRORALevelData levelData in talroraLevelDataList)
				{
					// Backward Compatibility
					if(levelData.moveLimitationConfig == -1)
					{
						// A value of -1 marks an unset config; tile and area limitations both
						// become 2, and any other constraint keeps -1.
						if(levelData.moveLimitation == TALRORALevelData.LIMITATION_CONSTRAINT.TileLimitation)
						{
							levelData.moveLimitationConfig = 2;
						}
						else if(levelData.moveLimitation == TALRORALevelData.LIMITATION_CONSTRAINT.AreaLimitation)
						{
							levelData.moveLimitationConfig = 2;
						}		
					}
				}
        		return talroraLevelDataList.ConvertAll<LevelData>(m => m);
			}
		}
		return null;
	}
}
