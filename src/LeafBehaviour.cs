/*
 * Plays one randomly chosen clip of the Animation at a random speed between 0.7 and 1.3, and
 * destroys the object once no animation is playing.
 */
using System;
using System.Collections;
using UnityEngine;

public class LeafBehaviour : MonoBehaviour
{
	[SerializeField]
	private Animation anim;

	private int totalClip;

	private void Start()
	{
		this.totalClip = this.anim.GetClipCount();
		this.playRandomAnim();
	}

	private void Update()
	{
		if (!this.anim.isPlaying)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void playRandomAnim()
	{
		// The int overload excludes its upper bound, so with 3 clips the index is 0, 1 or 2.
		int index = UnityEngine.Random.Range(0, this.totalClip);
		AnimationClip clipByIndex = this.getClipByIndex(index);
		this.anim[clipByIndex.name].speed = UnityEngine.Random.Range(0.7f, 1.3f);
		this.anim.Play(clipByIndex.name);
	}

	/// <summary>
	/// Walks the states in enumeration order and returns null when index is past the end.
	/// </summary>
	private AnimationClip getClipByIndex(int index)
	{
		int num = 0;
		IEnumerator enumerator = this.anim.GetEnumerator();
		while (enumerator.MoveNext())
		{
			AnimationState animationState = (AnimationState)enumerator.Current;
			if (num == index)
			{
				return animationState.clip;
			}
			num++;
		}
		return null;
	}
}
