/*
 * On start, sets local x to Screen.width and y to 0, and scales x and y by Main.APP_SCALE.
 */
using UnityEngine;

public class HUDVersion : MonoBehaviour {

	// Use this for initialization
	void Start () {
		this.transform.localPosition = new Vector3(Screen.width,0,this.transform.localPosition.z);
		this.transform.localScale = new Vector3(1f*Main.APP_SCALE, 1f*Main.APP_SCALE, 1);
	}

}
