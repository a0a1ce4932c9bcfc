/*
 * Describes a level's container, serialized as ContainerData, and turns it into scene objects:
 * walls become box colliders and spawn areas become corner pairs. LoadData finds the WallContainer
 * and SpawnContainer objects, reads the JSON (by WWW on Android, by file elsewhere), deserializes
 * it and calls PopulateTransformObject. That method replaces the children of both containers with
 * new walls and spawn areas. The private helpers convert JSON float arrays into Unity vectors and
 * quaternions.
 */
using UnityEngine;
using System;
using JsonFx.Json;
using System.IO;

namespace PhysicsPuzzle
{
	[Serializable]
	[JsonName("ContainerData")]
	public class PhysicsPuzzlePhysicalData
	{
		public string id = string.Empty;
		public string bgTextureName = string.Empty;

		public WallData [] wallData = new WallData[0];
		[Serializable]
		[JsonName("WallData")]
		public class WallData
		{
			public string name;
			public float [] worldPosition;
			public float [] worldRotation;
			public float [] localScale;
			public float [] boxSize;
			public float [] boxCenter;
		}

		public SpawnArea [] spawnArea = new SpawnArea[0];
		[Serializable]
		[JsonName("SpawnArea")]
		public class SpawnArea
		{
			public string name;
			public float [] point1Position;
			public float [] point2Position;
		}

		public static string BASE_PATH = UnityEngine.Application.dataPath +"/StreamingAssets/ContainerData/";
		static string FILE_EXT = ".json";

		public static PhysicsPuzzlePhysicalData LoadData(String containerFileName)
		{
			GameObject gobjWall, gobjSpawn;

			// Without both containers, nothing is read and an empty instance comes back, leaving
			// the scene unchanged.
			if(CheckForRequirements(out gobjWall, out gobjSpawn) == false) return new PhysicsPuzzlePhysicalData ();

			string json;
			if (Application.platform == RuntimePlatform.Android)
			{
				WWW www = new WWW(Application.streamingAssetsPath + "/ContainerData/" + containerFileName + FILE_EXT);
				while (!www.isDone) {}
				json = www.text;
			}
			else
			{
				StreamReader reader =  new StreamReader(BASE_PATH + containerFileName + FILE_EXT);
				json = reader.ReadToEnd();
				reader.Close ();
			}
			JsonReaderSettings reader_settings = new JsonFx.Json.JsonReaderSettings();
			reader_settings.TypeHintName = "__Type";
			JsonReader jsonReader = new JsonReader(json);
			PhysicsPuzzlePhysicalData data =  jsonReader.Deserialize<PhysicsPuzzlePhysicalData>();

			// Building the scene objects is part of loading, so each LoadData call rebuilds both
			// containers.
			data.PopulateTransformObject (gobjWall.transform, gobjSpawn.transform);
			return data;
		}

		public static bool CheckForRequirements(out GameObject gobjWall, out GameObject gobjSpawn)
		{
			gobjWall = GameObject.Find ("WallContainer");
			gobjSpawn = GameObject.Find ("SpawnContainer");

			
			if (gobjWall == null || gobjSpawn == null) 
			{
				Debug.LogError ("PhysicsPhysicalData:  Both 'WallContainer', 'SpawnContainer' and 'BGTexture' should exist in order to continue operation");
				return false;
			}

			return true;
		}

		public void PopulateTransformObject(Transform transformWallObject, Transform transformSpawnObject)
		{
			//Get rid of the old transforms
			while (transformWallObject.childCount > 0) 
			{
				// DestroyImmediate removes the child at once, so childCount drops and the loop
				// ends. A deferred Destroy would leave the count unchanged and the loop would
				// never finish.
				GameObject.DestroyImmediate (transformWallObject.GetChild (0).gameObject);
			}

			for (int i = 0; i < wallData.Length; i++) 
			{
				GameObject wallObj = new GameObject (wallData [i].name);
				wallObj.transform.parent = transformWallObject;
				// Each wall needs three values in worldPosition and localScale, four in
				// worldRotation (x, y, z, w), and two in boxCenter and boxSize; shorter arrays
				// throw IndexOutOfRangeException.
				wallObj.transform.position = Float3ToVector3 (wallData [i].worldPosition);
				wallObj.transform.rotation = Float4ToQuaternion (wallData [i].worldRotation);
				wallObj.transform.localScale = Float3ToVector3 (wallData [i].localScale);
				// The collider's offset and size are in the wall's local space, so they are scaled
				// by localScale.
				BoxCollider2D box = wallObj.AddComponent<BoxCollider2D> ();
				box.offset = Float2ToVector2 (wallData [i].boxCenter);
				box.size = Float2ToVector2 (wallData [i].boxSize);
			}

			//Get rid of the old transforms
			while (transformSpawnObject.childCount > 0) 
			{
				GameObject.DestroyImmediate (transformSpawnObject.GetChild (0).gameObject);
			}
			
			for (int i = 0; i < spawnArea.Length; i++) 
			{
				GameObject wallObj = new GameObject (spawnArea [i].name);
				wallObj.transform.parent = transformSpawnObject;
				// The area object sits at the world origin and its points are placed by world
				// position. Their local positions equal the loaded values only when the container
				// has no offset, rotation or scale.
				wallObj.transform.position = Vector3.zero;

				GameObject p1 = new GameObject ("Point1");
				p1.transform.parent = wallObj.transform;
				p1.transform.position = Float3ToVector3 (spawnArea [i].point1Position);

				GameObject p2 = new GameObject ("Point2");
				p2.transform.parent = wallObj.transform;
				p2.transform.position = Float3ToVector3 (spawnArea [i].point2Position);

				// The two points become the SpawnPoint's corners; its Min and Max positions are
				// their local positions.
				SpawnPoint spawn = wallObj.AddComponent<SpawnPoint> ();
				spawn.spawnCorner1 = p1;
				spawn.spawnCorner2 = p2;
			}
		}

		private static Quaternion Float4ToQuaternion(float [] float4)
		{
			// Values are taken as x, y, z, w, the same order QuaternionToFloat4 writes.
			return new Quaternion(float4[0], float4[1], float4[2], float4[3]);
		}

		private static float [] QuaternionToFloat4(Quaternion quat)
		{
			return new float [4] {quat.x, quat.y, quat.z, quat.w};
		}

		private static Vector3 Float3ToVector3(float [] float3)
		{
			return new Vector3 (float3 [0], float3 [1], float3 [2]);
		}

		private static float [] Vector3ToFloat3(Vector3 vect3)
		{
			return new float [3] {vect3.x, vect3.y, vect3.z};
		}

		private static float [] Vector2ToFloat2(Vector2 vect2)
		{
			return new float [2] {vect2.x, vect2.y};
		}

		private static Vector2 Float2ToVector2(float [] float2)
		{
			return new  Vector2 (float2 [0], float2 [1]);
		}
	}
}
