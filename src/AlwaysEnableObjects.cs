/*
 * Forces the listed objects on or off at Start; the disable pass runs second, so an object in both
 * lists ends up inactive.
 */
using UnityEngine;

public class AlwaysEnableObjects : MonoBehaviour 
{
	[SerializeField]
	GameObject[] AlwaysEnable;

	[SerializeField]
	GameObject[] AlwaysDisable;
	// Use this for initialization
	void Start () {
		
		foreach(GameObject go in AlwaysEnable)
			go.SetActive(true);
		
		foreach(GameObject go in AlwaysDisable)
			go.SetActive(false);
	}
	
}
