/*
 * For about two seconds after Start, every half second moves the camera to the overlay's x and y
 * and scales its orthographic size and transform by the x scale the overlay inherits.
 */
using System.Collections;
using UnityEngine;

public class RTCameraSnapToOverlay : MonoBehaviour
{
	[SerializeField]
	private Transform overlay;

	private float startSize;

	private Camera cam;

	private float t;

	private void Start()
	{
		this.cam = base.GetComponent<Camera>();
		this.startSize = this.cam.orthographicSize;
		base.StartCoroutine(this.UpdateLayout());
	}

	private IEnumerator UpdateLayout()
	{
		this.t = 0f;
		while (this.t < 2f)
		{
			Vector3 newPos = Vector3.zero;
			newPos.x = this.overlay.position.x;
			newPos.y = this.overlay.position.y;
			newPos.z = base.transform.position.z;
			base.transform.position = newPos;
			// Dividing lossy by local scale leaves only the parents' scale; for example, lossy 2
			// with local 1 doubles the starting size.
			float scale = this.overlay.lossyScale.x / this.overlay.localScale.x;
			this.cam.orthographicSize = this.startSize * scale;
			base.transform.localScale = new Vector3(scale, scale, 1f);
			yield return new WaitForSeconds(0.5f);
			this.t += 0.5f;
		}
	}
}
