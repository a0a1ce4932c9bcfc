/*
 * Each frame, scales this object to the main camera's orthographic size over five; size 10 gives
 * (2, 2, 1).
 */
using UnityEngine;

public class M3MiniLoader : MonoBehaviour
{
	private void Update()
	{
		if (Camera.main != null)
		{
			if (transform.localScale.x != Camera.main.orthographicSize/5f)
			{
				transform.localScale = new Vector3(Camera.main.orthographicSize/5f, Camera.main.orthographicSize/5f, 1);
			}
		}
	}
}
