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
				foreach(TALRORALevelData jns in talroraLevelDataList)
				{
					// Backward Compatibility
					if(jns.moveLimitationConfig == -1)
					{
						// Only these two constraints get the default of 2; a level with any other
						// constraint keeps -1.
						if(jns.moveLimitation == TALRORALevelData.LIMITATION_CONSTRAINT.TileLimitation)
						{
							jns.moveLimitationConfig = 2;
						}
						else if(jns.moveLimitation == TALRORALevelData.LIMITATION_CONSTRAINT.AreaLimitation)
						{
							jns.moveLimitationConfig = 2;
						}		
					}
				}
        		return talroraLevelDataList.ConvertAll<LevelData>(m => m);
			}
		}
		// Null when the file is empty or does not deserialize.
		return null;
	}
}
