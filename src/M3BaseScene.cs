using UnityEngine;

/// <summary>
/// Class M3BaseScene.
/// </summary>
public class M3BaseScene : MonoBehaviour
{
	/// <summary>
	/// The main camera.
	/// </summary>
	public Camera MainCamera;

	/// <summary>
	/// Init the specified param.
	/// </summary>
	/// <param name="param">Parameter.</param>
	public virtual void Init(string param = null){}
	
	/// <summary>
	/// Abouts to destroy.
	/// </summary>
	public virtual void AboutToDestroy(){}
}
