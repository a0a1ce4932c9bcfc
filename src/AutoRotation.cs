using UnityEngine;

public class AutoRotation : MonoBehaviour {

	[SerializeField]
	public Vector2 SpeedRange;

	float speed;
	// Use this for initialization
	void Start () {

		// Picked once per instance, in degrees per second, within SpeedRange.
		speed = Random.Range(SpeedRange.x, SpeedRange.y);
	}
	
	// Update is called once per frame
	void Update () {

		transform.localEulerAngles += new Vector3(0, 0, speed * Time.deltaTime);
	}
}
