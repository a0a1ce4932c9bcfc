using UnityEngine;
using System.Collections;

/// <summary>
/// Class M3SceneManager.
/// </summary>
public class M3SceneManager : MonoBehaviour
{
	/// <summary>
	/// Gets the last unloced k_world identifier delegate.
	/// </summary>
	/// <returns>The last unloced k world identifier delegate.</returns>
	public delegate int GetLastUnlocedkWorldIdDelegate();

	/// <summary>
	/// The state.
	/// </summary>
	private enum State
	{
		Normal,
		Loading,
		WaitingForUserResponse
	}

	/// <summary>
	/// The name of the camera.
	/// </summary>
	public string CameraName = "Camera";
	
	/// <summary>
	/// The name of the scene holder.
	/// </summary>
	public string SceneHolderName = "SceneHolder";

	/// <summary>
	/// The mini loader perfab.
	/// </summary>
	public Transform MiniLoaderPerfab;

	/// <summary>
	/// The removeUnusedAssetsWhenSwitchingScenes.
	/// </summary>
	public bool removeUnusedAssetsWhenSwitchingScenes = true;
	
	/// <summary>
	/// The name of the current scene.
	/// </summary>
	private string currentSceneName; 
	
	/// <summary>
	/// The name of the prev scene.
	/// </summary>
	private string prevSceneName;
	
	/// <summary>
	/// The mini loader.
	/// </summary>
	private Transform miniLoader;
	
	/// <summary>
	/// The state.
	/// </summary>
	private State state;

	/// <summary>
	/// The instance.
	/// </summary>
	private static M3SceneManager instance;
	
	/// <summary>
	/// The get last unloced k_world id delegate.
	/// </summary>
	private GetLastUnlocedkWorldIdDelegate getLastUnlocedkWorldIdDelegate;
		
	public void SetGetLastUnlockedWorldIdCallback(GetLastUnlocedkWorldIdDelegate getLastUnlockedWorldId)
	{
		getLastUnlocedkWorldIdDelegate = getLastUnlockedWorldId;
	}
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// The most recently awakened manager replaces any earlier instance.
		instance = this;
	}
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	public static M3SceneManager GetInstance()
	{
		if(instance == null)
		{
			throw new MissingReferenceException("M3SceneManager instance does not exist");
		}

		return instance;
	}

	/// <summary>
	/// Determines whether this instance has instance.
	/// </summary>
	/// <returns><c>true</c> if this instance has instance; otherwise, <c>false</c>.</returns>
	public static bool HasInstance()
	{
		return instance != null;
	}

	/// <summary>
	/// Loads the previous scene.
	/// </summary>
	/// <param name="parameter">Parameter.</param>
	public void LoadPreviousScene(string parameter = null)
	{
		if (string.IsNullOrEmpty(prevSceneName))
		{
			return;
		}
		
		LoadScene(prevSceneName, parameter);
	}
	
	/// <summary>
	/// Loads the scene.
	/// </summary>
	/// <param name="sceneName">Scene name.</param>
	/// <param name="param">Parameter.</param>
	public void LoadScene(string sceneName, string param = null)
	{
		// A second load request made while one is running, or while waiting for a user response,
		// is dropped rather than queued.
		if (state != State.Normal)
		{
			return;
		}
		
		state = State.Loading;
		
		// Shifting the current name into the previous one happens before the AdvScene suffix is
		// added, so the previous name keeps the world suffix of an adventure map.
		prevSceneName = currentSceneName;
		currentSceneName = sceneName;
		
		if (currentSceneName == "AdvScene")
		{
			if(LevelDataManager.GetSelectedLevelData() != null)
			{
				// The adventure map name ends with the world id, taken from the selected level if
				// there is one.
				currentSceneName = currentSceneName + LevelDataManager.GetWorldIdByLevelId(LevelDataManager.GetSelectedLevelData().id);
			}
			else
			{
				// With no selected level this delegate must already be set through
				// SetGetLastUnlockedWorldIdCallback.
				currentSceneName = currentSceneName + getLastUnlocedkWorldIdDelegate();
			}
		}
		
		StartCoroutine(loadSceneCoroutine(currentSceneName, param));
	}
	
	/// <summary>
	/// Loads the scene coroutine.
	/// </summary>
	/// <returns>The scene coroutine.</returns>
	/// <param name="targetSceneName">Target scene name.</param>
	/// <param name="param">Parameter.</param>
	private IEnumerator loadSceneCoroutine(string targetSceneName, string param = null)
	{
		GameObject camera = GameObject.Find(this.CameraName);
		GameObject sceneHolder = GameObject.Find(SceneHolderName);

		// Renaming frees the names, so the later lookup by SceneHolderName finds the holder from
		// the newly loaded scene.
		if (camera)
		{
			camera.name = "Prev" + CameraName;
		}

		if (sceneHolder)
		{
			sceneHolder.name = "Prev" + SceneHolderName;
		}

		// The camera position is read without a null check, so a scene must always contain an
		// object with CameraName.
		yield return StartCoroutine(instantiateMiniLoader(camera.transform.position));

		if (UnityEngine.Application.HasProLicense())
		{
			AsyncOperation loadOperation = UnityEngine.Application.LoadLevelAdditiveAsync(targetSceneName);
			yield return loadOperation;
		}
		else
		{
			UnityEngine.Application.LoadLevelAdditive(targetSceneName);
			yield return 0;
		}

		// The loaded scene must contain an object named SceneHolderName with an M3BaseScene
		// component.
		GameObject scene = GameObject.Find(SceneHolderName);
		M3BaseScene baseScene = scene.GetComponent<M3BaseScene>();

		baseScene.MainCamera.gameObject.SetActive(true);

		M3InputManager.GetInstance().Init(baseScene.MainCamera);

		// The old scene gets its AboutToDestroy call only after the new camera is active and input
		// is bound to it.
		if (sceneHolder)
		{
			sceneHolder.GetComponent<M3BaseScene>().AboutToDestroy();
		}

		yield return StartCoroutine(deleteObjectsAndUnloadResuoruce(camera, sceneHolder));

		// The new scene is initialised only after the old objects are destroyed and assets are
		// unloaded.
		baseScene.Init(param);
		
		yield return StartCoroutine(removeMiniLoader());

		// The manager accepts new load requests only after the loader has been shown for at least
		// two seconds in all.
		state = State.Normal;
	}
	
	/// <summary>
	/// Instantiates the mini loader.
	/// </summary>
	/// <returns>The mini loader.</returns>
	/// <param name="cameraPosition">Camera position.</param>
	private IEnumerator instantiateMiniLoader(Vector3 cameraPosition)
	{
		Vector3 pos = new Vector3(cameraPosition.x, cameraPosition.y, 0);
		miniLoader = Instantiate(MiniLoaderPerfab, pos, Quaternion.identity) as Transform;
		yield return new WaitForSeconds(1);
	}
	
	/// <summary>
	/// Removes the mini loader.
	/// </summary>
	/// <returns>The mini loader.</returns>
	private IEnumerator removeMiniLoader()
	{
		yield return new WaitForSeconds(1);

		Destroy(miniLoader.gameObject);
	}
	
	/// <summary>
	/// Sets the mini loader position.
	/// </summary>
	/// <param name="postion">Position.</param>
	/// <param name="scale">Scale.</param>
	private void setMiniLoaderPosition(Vector3 postion, float scale)
	{
		Vector3 pos = new Vector3(postion.x, postion.y, 0);
		
		miniLoader.position = pos;
		miniLoader.localScale = new Vector3(scale, scale, 1);
	}
	
	private void resetMiniLoaderLocalPosition()
	{
		miniLoader.localPosition = new Vector3(0, 0, 10);
	}

    private IEnumerator deleteObjectsAndUnloadResuoruce(params GameObject[] destroyObjects)
	{
		foreach(GameObject eachObject in destroyObjects)
		{
			if (eachObject == null)
			{
				continue;
			}
			
			// Children are destroyed explicitly as well as their parent.
			foreach (Transform child  in eachObject.transform)
			{
				Destroy(child.gameObject);
			}
			
			Destroy(eachObject);
		}

		if(removeUnusedAssetsWhenSwitchingScenes)
		{
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		
		// This short wait lets Destroy take effect before the next step.
		yield return new WaitForSeconds(0.1f);
	}
}
