using UnityEngine;

/// <summary>
/// Root behaviour of a scene, on the scene's "Camera" object. SceneManager waits for isDone, then
/// calls Init, and calls Destroy before the scene is unloaded. Subclasses read input by calling
/// ProcessInput() from their Update; it hands every touch, or the mouse as finger 0, to the
/// five-argument ProcessInput.
/// </summary>
public class BaseScene : MessageHandler
{
	public bool isDone = false;

	protected bool disableAllInput = false;

	private Camera sceneCamera;

	public virtual void Start()
	{
		sceneCamera = GetComponent<Camera>();
		isDone = true;
	}

	public virtual void Update()
	{
	}

	public virtual void Init()
	{
	}

	public virtual void Destroy()
	{
	}

	/// <summary>
	/// Ray through a screen point, cast by this scene's camera.
	/// </summary>
	protected Ray GetRay(Vector2 screenPos)
	{
		if (sceneCamera == null) sceneCamera = GetComponent<Camera>();
		return sceneCamera.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0));
	}

	/// <summary>
	/// True when any touch, or the mouse when there are no touches, was used by the scene.
	/// </summary>
	public bool ProcessInput()
	{
		if (Input.touchCount > 0)
		{
			bool used = false;
			foreach (Touch touch in Input.touches)
			{
				used |= ProcessInput(touch.phase == TouchPhase.Began,
					touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary,
					touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled,
					touch.position, touch.fingerId);
			}
			return used;
		}
		return ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0), Input.GetMouseButtonUp(0), Input.mousePosition, 0);
	}

	public virtual bool ProcessInput(bool pressed, bool hold, bool released, Vector2 inputPosition, int fingerId)
	{
		return false;
	}
}
