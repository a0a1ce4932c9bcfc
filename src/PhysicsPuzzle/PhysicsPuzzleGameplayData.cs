/*
 * Describes one puzzle level and the ids of its limits, objectives and container records,
 * serialized under the JSON name GameplayData. LoadData reads a JSON file through FileManager and
 * deserializes it. Clone and CopyFrom copy every field, giving the copy its own gravity vector and
 * cube list.
 */
using UnityEngine;
using System;
using PhysicsPuzzle.CustomTypes;
using JsonFx.Json;

namespace PhysicsPuzzle
{
	[Serializable]
	[JsonName ("GameplayData")]
	public class PhysicsPuzzleGameplayData 
	{
		public string id;
		public string levelName;
		public string levelDescription;
		public string limitsID;
		public string objectivesID;
		public string containerID;
		public int maxTileCount;
		public PPVector2 gravity;
		public int [] cubesList;

		private static string FILENAME = "LevelData/";
		/// <summary>
		/// Evaluated once at type initialization; LoadData uses the relative FILENAME path instead.
		/// </summary>
		public static string BASE_PATH = Application.dataPath + "/StreamingAssets/"+ FILENAME;
		public static string FILE_EXT = ".json";

		/// <summary>
		/// Non-null defaults matter because Clone and CopyFrom read gravity and cubesList without
		/// null checks.
		/// </summary>
		public PhysicsPuzzleGameplayData ()
		{
			id = string.Empty;
			levelName = string.Empty;
			levelDescription = string.Empty;
			limitsID = string.Empty;
			objectivesID = string.Empty;
			containerID = string.Empty;
			maxTileCount = 0;
			gravity = new PPVector2 (0, 0);
			cubesList = new int[0];
		}

		public PhysicsPuzzleGameplayData Clone()
		{
			PhysicsPuzzleGameplayData clone = new PhysicsPuzzleGameplayData();

			clone.id = this.id;
			clone.levelName = this.levelName;
			clone.levelDescription = this.levelDescription;
			clone.limitsID = this.limitsID;
			clone.objectivesID = this.objectivesID;
			clone.containerID = this.containerID;
			clone.maxTileCount = this.maxTileCount;
			clone.gravity = new PPVector2 (this.gravity.x, this.gravity.y);
			clone.cubesList = (int []) this.cubesList.Clone();

			return clone;
		}

		public void CopyFrom(PhysicsPuzzleGameplayData data)
		{
			this.id = data.id;
			this.levelName = data.levelName;
			this.levelDescription = data.levelDescription;
			this.limitsID = data.limitsID;
			this.objectivesID = data.objectivesID;
			this.containerID = data.containerID;
			this.maxTileCount = data.maxTileCount;
			this.gravity = new PPVector2 (data.gravity.x, data.gravity.y);
			this.cubesList = (int []) data.cubesList.Clone();
		}

		public static PhysicsPuzzleGameplayData LoadData(string gameplayFileName)
		{
			// For a name such as level1, this asks FileManager for LevelData/level1.json.
			string jsonData = FileManager.LoadAppFile (FILENAME + gameplayFileName + FILE_EXT);
			// The reader is built with default settings, unlike the lenient settings in
			// JsonFXSerializer.
			JsonReader reader = new JsonReader (jsonData);
			PhysicsPuzzleGameplayData data =  reader.Deserialize<PhysicsPuzzleGameplayData> ();

			return data;
		}
	}
}
