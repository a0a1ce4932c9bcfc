/*
 * Caches this object's legacy Animation at Start and plays clips on it by name.
 */
using UnityEngine;

public class AnimationHelper_PlayAnimation : MonoBehaviour {
	
	Animation anim;
	
    void Start() {
        
        anim = GetComponent<Animation>();
		
    }
    public void PlayAnimation( string str ) {
        anim.Play( str );
    }
}
