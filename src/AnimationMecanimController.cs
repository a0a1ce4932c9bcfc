/*
 * Sets the Animator to a random speed between SpeedMin and SpeedMax at Start. When DoRandomInvoke
 * is set, it also fires the Animator's "Play" trigger again and again after random delays.
 */
using UnityEngine;

public class AnimationMecanimController : MonoBehaviour {
    public bool DoRandomInvoke;

    public float SpeedMin = 1.0f;
    public float SpeedMax = 2.0f;

    public float InvokeMin = 1.0f;
    public float InvokeMax = 2.0f;

	Animator anim;
	
    void Start() {
        anim = transform.GetComponent<Animator>();

        if (anim != null) {
            anim.speed = Random.Range(SpeedMin, SpeedMax);
        }

        if (DoRandomInvoke) {
            Invoke("Play", Random.Range(InvokeMin, InvokeMax));
        }
    }

    /// <summary>
    /// Reschedules itself each time, so the trigger keeps firing at random intervals between
    /// InvokeMin and InvokeMax for as long as the component exists.
    /// </summary>
    void Play() {
        anim.SetTrigger("Play");
        Invoke("Play", Random.Range(InvokeMin, InvokeMax));
    }
}
