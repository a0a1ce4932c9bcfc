using UnityEngine;

/*must attach this code on gameobj with tk2danimatedsprite
* 
*/
public class SwitchSpriteInAnimationSystem : MonoBehaviour {

	int rotationVelo;

	private void SwitchSprite(string sprite){
		tk2dAnimatedSprite animY = gameObject.GetComponent<tk2dAnimatedSprite>();
		animY.Play(sprite);
	}

	/// <summary>
	/// Spawns the fruit effect of this type at the object's position; called from animation events.
	/// </summary>
	private void CreateFruitSlice(int type) {
		SFXManager.inst.PlayFruitFX (type, gameObject.transform.position.x, gameObject.transform.position.y, true, false, false, -2);
	}

	private void setRotationSpeed(int input){
		rotationVelo = input;
	}

	//update the rotation if the rotationVelo is set to negative or positive
	private void Update(){
			// Degrees per second about local Z; zero stops the spin, and the sign sets the
			// direction.
			if(rotationVelo != 0)
				transform.Rotate (Vector3.forward*rotationVelo*Time.deltaTime,Space.Self);
	}
}
