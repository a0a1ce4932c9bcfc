/*
 * Starts the named clip at a random point in its length.
 */
using UnityEngine;

public class RandomStartTimeAnimation : MonoBehaviour {

	public string ClipName;

	void Start () {
		GetComponent<Animation> ()[ClipName].time = Random.Range (0,GetComponent<Animation> ()[ClipName].length);
	}

}
