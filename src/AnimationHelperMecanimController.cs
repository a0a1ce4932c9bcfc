/*
 * Caches this object's Animator at Start and forwards SetTrigger calls to it by trigger name.
 */
using UnityEngine;

public class AnimationHelperMecanimController : MonoBehaviour {
	
	Animator anim;
	
    void Start() {
        
        anim = GetComponent<Animator>();
		
    }
    public void SetTrigger( string str ) {
        anim.SetTrigger( str );
    }
}
