/*
 * Fades a tk2dTextMesh's alpha to 0 or 1 over a given time in a coroutine, committing the text
 * every frame.
 */
using UnityEngine;
using System.Collections;

public class AnimationHelper_Tk2dTextFade : MonoBehaviour {
    protected tk2dTextMesh text;

    Color col;

    // Use this for initialization
    void Start()
    {
        text = GetComponent<tk2dTextMesh>();
    }

    public void FadeOut(float duration)
    {
        StartCoroutine(FadeCoroutine(0, duration));
    }

    public void FadeIn(float duration)
    {
        StartCoroutine(FadeCoroutine(1, duration));
    }

    /// <summary>
    /// Moves the alpha from its value at the start toward the target, with t running from 0 toward
    /// 1 as elapsed time divided by duration.
    /// </summary>
    IEnumerator FadeCoroutine(float target, float duration)
    {
        col = text.color;

        float totalTime = 0f;
        float t = 0f;
        float startAlpha = col.a;

        while (totalTime < duration)
        {
            t = totalTime / duration;
            col.a = MathUtils.Linear(startAlpha, target, t);
            text.color = col;
            text.Commit();
            totalTime += Time.deltaTime;

            yield return null;
        }

        // Sets the exact target after the loop, because the last frame's t stays below 1; with a
        // duration of zero or less the loop is skipped and the alpha jumps straight to the target.
        t = 1;
        col.a = target;
        text.color = col;
        text.Commit(); 

        yield return null;
    }

}
