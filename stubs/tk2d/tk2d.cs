// Stand-in for the 2D Toolkit (tk2d) components: no mesh is built, each component keeps what is set on it.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50f, 50f);
}

/// <summary>Draws no frames: Play/PlayFromFrame/Stop change nothing that can be seen.</summary>
public class tk2dAnimatedSprite : tk2dSprite
{
	public float ClipFps;
	public void Play(string name) { }
	public void PlayFromFrame(int frame) { }
	public void Stop() { }
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	/// <summary>Rebuilds the text mesh from text and color in tk2d; there is no mesh here.</summary>
	public void Commit() { }
}

/// <summary>A pixel-perfect camera: one world unit a screen pixel, the camera's position at the screen's bottom-left.</summary>
public class tk2dCamera : MonoBehaviour
{
	public bool forceResolutionInEditor;

	void Awake()
	{
		var cam = GetComponent<Camera>();
		if (cam == null) return;
		var m = new Matrix4x4();
		m.m00 = 2f / Screen.width; m.m03 = -1f; m.m11 = 2f / Screen.height; m.m13 = -1f; m.m33 = 1f;
		cam.projectionMatrix = m;
	}
}

public class tk2dSpriteCollectionData : MonoBehaviour { }
