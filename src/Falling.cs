/*
 * Moves the object like a thrown, spinning body that falls. Awake stores its starting place and
 * angle. Start picks a random gravity, a sideways speed, an upward speed and a spin. Update then
 * moves it each frame and pulls its vertical speed down. reset() puts it back at the start,
 * standing still vertically.
 */
using UnityEngine;

public class Falling : MonoBehaviour
{

	private float maxVy = -500;
	private float gravity;
	public float minVx;
	public float maxVx;
	private float minVy;

	private float randomVx;
	private float randomVy;
	private float randomSpin;
	[System.Serializable]
	public struct MinMax
	{
		public float min;
		public float max;
	}


	
	// Use this for initialization
	void Awake () {
		originalPosition = new Vector3 (transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
		originalAngle = new Vector3(transform.eulerAngles.x,transform.eulerAngles.y,transform.eulerAngles.z);

	}
	

	Vector3 originalPosition;
	Vector3 originalAngle;
	void Start () {
		// Random.value is in [0,1], so gravity falls between -1800 and -2500 units per second
		// squared.
		gravity = - (Random.value *700 + 1800);
		randomVx = (Random.value * (maxVx - minVx) ) + minVx;
		randomVy = (Random.value * (maxVy - minVy) ) + minVy;
		randomSpin = - randomVx;
		terminalVelocityY = - randomVy;
	}
	
	float terminalVelocityY;
	// Update is called once per frame
	void Update () {
		transform.localPosition += new Vector3 (randomVx * Time.deltaTime, terminalVelocityY * Time.deltaTime, 0);
		transform.eulerAngles += new Vector3(0,0,randomSpin * Time.deltaTime);
		terminalVelocityY += gravity * Time.deltaTime;
	}

	public void reset() {
		transform.localPosition = new Vector3 (originalPosition.x, originalPosition.y, originalPosition.z);
		transform.eulerAngles = new Vector3(originalAngle.x,originalAngle.y,originalAngle.z);
		// Sideways speed and spin keep their Start values.
		terminalVelocityY = 0;
	}

}
