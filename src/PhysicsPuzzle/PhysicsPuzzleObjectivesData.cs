/*
 * Defines a level's goal: a type, a duration, and the cube types and counts it requires,
 * serialized as ObjectivesData. LoadData reads ObjectivesData/<name>.json through FileManager and
 * deserializes it with default reader settings.
 */
using UnityEngine;
using System;
using JsonFx.Json;

namespace PhysicsPuzzle
{
	[Serializable]
	[JsonName("ObjectivesData")]
	public class PhysicsPuzzleObjectivesData
	{
		public string id = string.Empty;
		public string type = string.Empty;
		public float duration;

		/// <summary>
		/// Starts empty so an objective with no required cubes still has a non-null array.
		/// </summary>
		public RequireCubesData [] requiredCubes = new RequireCubesData[0];
		[Serializable]
		[JsonName("RequireCubesData")]
		public class RequireCubesData
		{
			public string type;
			public int quantity;
		}


		static string FILENAME = "ObjectivesData/";
		public static string BASE_PATH = UnityEngine.Application.dataPath +"/StreamingAssets/" +FILENAME;
		static string FILE_EXT = ".json";

		public static PhysicsPuzzleObjectivesData LoadData(String objectiveFileName)
		{
			string jsonData = FileManager.LoadAppFile (FILENAME + objectiveFileName + FILE_EXT);
			JsonReader reader = new JsonReader (jsonData);
			PhysicsPuzzleObjectivesData data =  reader.Deserialize<PhysicsPuzzleObjectivesData> ();

			return data;
		}
	}
}
