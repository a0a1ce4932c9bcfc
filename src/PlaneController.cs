/*
 * Finds every Animation on this object and its children, once in Start. Each method plays one
 * named rotor or idle clip on each Animation that has that clip.
 */
using UnityEngine;

public class PlaneController : MonoBehaviour
{

	private Animation[] anims;

	// Use this for initialization
	void Start ()
	{
		anims = transform.GetComponentsInChildren<Animation>();
	}

	void StartRotor() {
		foreach (Animation curAnim in anims) {
			// The indexer gives null when the clip is missing, so Animations without it are
			// skipped.
			if (curAnim ["PlaneRotorStart"] != null) {
				curAnim.Play ("PlaneRotorStart");
			}
		}
	}

	void SpinRotor() {
		foreach (Animation curAnim in anims) {
			if (curAnim ["PlaneRotorSpin"] != null) {
				curAnim.Play ("PlaneRotorSpin");
			}
		}
	}

	void StopRotor() {
		foreach (Animation curAnim in anims) {
			if (curAnim ["PlaneRotorStop"] != null) {
				curAnim.Play ("PlaneRotorStop");
			}
		}
	}
	void StartFloatingMovement() {
		foreach (Animation curAnim in anims) {
			if (curAnim ["Plane_Idle"] != null) {
				curAnim ["Plane_Idle"].wrapMode = WrapMode.Loop;
				curAnim.Play ("Plane_Idle");
			}
		}
	}

	void StopFloatingMovement() {
		foreach (Animation curAnim in anims) {
			if (curAnim ["Plane_Idle"] != null) {
				// Nothing is stopped here; the clip only stops looping.
				curAnim["Plane_Idle"].wrapMode = WrapMode.Once;
			}
		}
	}



}
