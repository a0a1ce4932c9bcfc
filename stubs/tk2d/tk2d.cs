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

public class tk2dCamera : MonoBehaviour
{
	public bool forceResolutionInEditor;
}

public class tk2dSpriteCollectionData : MonoBehaviour { }
