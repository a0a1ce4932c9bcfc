/*
 * Plays the default clip of one of the serialized Animation components, chosen by array index.
 */
using UnityEngine;

public class AnimationHelper_PlayObjectAnimation : MonoBehaviour {
    [SerializeField]
	private Animation[] ObjectAnim;
	public void PlayObjectAnim (int objIndex) {
        ObjectAnim[objIndex].Play();
    }
}
