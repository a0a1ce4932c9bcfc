/*
 * Cloud-themed loader that tints its cloud sprites to match the scenes it moves between and
 * chooses whether it leaves upward or downward. SetupCloudColor must run before
 * PlayCloudColorLerp, since it collects the cloud renderers, picks the two tint indices and sets
 * the start tint. ChangeState replaces the base version rather than calling it, so it repeats the
 * base steps and adds the direction flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class JungleMiniLoader_Cloud : JungleMiniLoader 
{
	enum TransitionDirection
	{
		UP,
		DOWN
	}

	List<SpriteRenderer> cloudSprs;
	[SerializeField] Color[] cloudTint;
    [SerializeField] float tintDuration;
	[HideInInspector] public int startColorIndex;
    [HideInInspector] public int endColorIndex;

	TransitionDirection direction;

    protected override void Start()
	{
		base.Start();
	}

	public void SetupCloudColor(string from, string to)
	{
		ReferenceAllClouds();

		// Names without "LevelSelect" map to tint 0; otherwise the remaining digits are the index,
		// so "LevelSelect3" picks cloudTint[3].
		if(string.IsNullOrEmpty(from) || !from.Contains("LevelSelect"))
		{
			startColorIndex = 0;
		}
		else
		{
			startColorIndex = int.Parse(from.Replace("LevelSelect", string.Empty));
		}

        if (string.IsNullOrEmpty(to) || !to.Contains("LevelSelect"))
        {
            endColorIndex = 0;
        }
        else
        {
            endColorIndex = int.Parse(to.Replace("LevelSelect", string.Empty));
        }

        // Equal indices count as UP.
        direction = (startColorIndex <= endColorIndex) ? TransitionDirection.UP : TransitionDirection.DOWN;

		SetCloudColor(cloudTint[startColorIndex]);
	}

	public void PlayCloudColorLerp()
	{
		StartCoroutine(PlayCloudColorLerpCoroutine());
	}

	void ReferenceAllClouds()
	{
		cloudSprs = new List<SpriteRenderer>();

		SpriteRenderer[] sprs = GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer spr in sprs)
		{
			// Collects every renderer among this object and its children whose name contains
			// "Cloud".
			if(spr.name.Contains("Cloud"))
				cloudSprs.Add(spr);
		}
	}

	void SetCloudColor(Color col)
	{
		foreach(SpriteRenderer spr in cloudSprs)
		{
			spr.color = col;
		}
	}

	IEnumerator PlayCloudColorLerpCoroutine()
	{
		float t = 0f;

		while(t < 1f)
		{
			SetCloudColor(Color.Lerp(cloudTint[startColorIndex], cloudTint[endColorIndex], t));

            // t grows by frame time over tintDuration: with a duration of 2 s and 0.02 s frames
            // the blend takes about 100 frames.
            t += Time.deltaTime / tintDuration;
			yield return null;
		}

		// The loop stops with t just below 1, so the exact end tint is set afterwards.
		SetCloudColor(cloudTint[endColorIndex]);

		yield return null;
	}

	public override void ChangeState(JungleMiniLoader.MiniloaderState nextState)
	{
		Debug.Log("Mini Loader Stage " + state + " new " + nextState );
		state = nextState;
	
		if (state == MiniloaderState.Removing)
		{
			Debug.Log ("[MiniLoader] Removing");
			// MoveUp is set before IsFinishLoading so the finish animation can read the direction.
			anim.SetBool("MoveUp", direction == TransitionDirection.UP);
			anim.SetBool("IsFinishLoading", true);
		}
	}
}
