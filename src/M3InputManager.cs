/*
 * Unity component that turns mouse input in the editor and first-finger touch on devices into
 * pressed, held, released and position queries. A single instance is created lazily on its own
 * GameObject. Init must supply a camera before world positions are requested. On devices, the
 * pressed and hold checks remember the last touch position, so position queries still return a
 * point after the finger lifts.
 */
using UnityEngine;

public class M3InputManager : MonoBehaviour
{
    Camera mainCamera;
    static M3InputManager instance;

    Vector2 lastTouchPosition;

    #region properties

    public bool IsInited { get { return mainCamera != null; } }

    #endregion

    public static M3InputManager GetInstance()
    {
        if (instance == null) {
            GameObject inputManager = new GameObject("M3InputManager");
            instance = inputManager.AddComponent<M3InputManager>();
        }

        return instance;
    }

    public void Init(Camera mainCamera) {
        this.mainCamera = mainCamera;
    }

    /// <summary>
    /// It returns the position in world position
    /// </summary>
    public Vector2 GetInputPosition()
    {
        Vector2 screenPosition = GetScreenInputPosition();
        Ray ray = mainCamera.ScreenPointToRay(screenPosition);
        // Only the x and y of the ray origin are kept; the depth is dropped.
        Vector2 inputPosition = new Vector2(ray.origin.x, ray.origin.y);
        return inputPosition;
    }

    public Vector2 GetScreenInputPosition()
    {
        Vector2 inputPosition = Vector2.zero;

        if (Application.isEditor)
        {
            inputPosition = Input.mousePosition;
        }
        else if (Input.touches.Length > 0)
        {
            inputPosition = Input.touches[0].position;
        }
        else
        {
            // This value is updated only by GetInputPressed and GetInputHold, so it holds the last
            // point those calls saw.
            inputPosition = lastTouchPosition;
        }

        return inputPosition;
    }

    public bool GetInputPressed()
    {
        if (Application.isEditor)
        {
            return Input.GetMouseButtonDown(0);
        }
        else
        {
            if (Input.touches.Length == 0) return false;

            lastTouchPosition = Input.touches[0].position;
            
            return Input.touches[0].phase == TouchPhase.Began;
        }
    }

    public bool GetInputReleased()
    {
        if (Application.isEditor)
        {
            return Input.GetMouseButtonUp(0);
        }
        else
        {
            if (Input.touches.Length == 0) return false;

            return Input.touches[0].phase == TouchPhase.Ended;
        }
    }

    public bool GetInputHold()
    {
        if (Application.isEditor)
        {
            return Input.GetMouseButton(0);
        }
        else
        {
            if (Input.touches.Length == 0) return false;

            lastTouchPosition = Input.touches[0].position;

            // Any phase except Ended counts as held, including Began, so a fresh touch reports
            // both pressed and held.
            return Input.touches[0].phase != TouchPhase.Ended;
        }
    }
}
