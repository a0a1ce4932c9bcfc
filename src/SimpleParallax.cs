/*
 * Moves the object against the camera's motion, scaled by offset.
 */
using UnityEngine;

public class SimpleParallax : MonoBehaviour {
	
	private float ox;
	private float oy;
	public float offset;
	
	private Transform currentCamera;

	void Awake() {
		
	}
	
	// Use this for initialization
	void Start () {
		currentCamera = GameObject.FindGameObjectWithTag("MainCamera").transform;
		ox = transform.localPosition.x;
		oy = transform.localPosition.y;
	}
	
	
	// Update is called once per frame
	void Update () {
		// Example: ox=10, camera x=4, offset=0.5 gives 10+(10-4)*0.5 = 13.
		transform.localPosition = new Vector3(ox + (ox - currentCamera.position.x) * offset, oy + (oy - currentCamera.position.y) * offset, transform.localPosition.z);
	}
	
}
