/*
 * Swaps the sprite on this object's SpriteRenderer, chosen from Sprites by index or by name, and
 * records the chosen name. It also drives an Animator found among its parent's children through
 * integer MainState and SubState parameters. Each request sets the parameter, waits one frame and
 * only then updates the stored state, depending on whether layer 0 is in a transition.
 */
using UnityEngine;

using System;
using System.Collections;

public class SwitchSprite : MonoBehaviour
{
    public Sprite[] Sprites;

    private void Start()
    {
        MainState = GUIMainState.ActiveIdle;
        SubState = GUISubState.None;

        // Without a parent, ObjectAnimator stays null and both state setters leave the animator
        // alone.
        if (this.transform.parent != null)
        {
            ObjectAnimator = this.transform.parent.GetComponentInChildren<Animator>();
        }
    }

    public void ChangeSprite(int index)
    {
        this.transform.GetComponent<SpriteRenderer>().sprite = this.Sprites[index];
        this.SpriteName = this.Sprites[index].name;
    }

    internal void ChangeSprite(string spriteName)
    {
        Sprite spr = Array.Find(this.Sprites,
                                    m => m.name == spriteName);

        // A Unity Object converts to false when Array.Find returns null, so an unknown name logs
        // an error and leaves both the sprite and SpriteName unchanged.
        if (spr)
        {
            this.transform.GetComponent<SpriteRenderer>().sprite = spr;
            this.SpriteName = spriteName;
        }
        else
        {
            Debug.LogError("Cannot Find Sprite Name " + spriteName);
        }
    }

    public bool SetGuiMainState(GUIMainState mainState)
    {
        // Returns true as soon as the request starts, although the state only changes a frame
        // later and only if a transition began; false means there is no animator.
        if (this.ObjectAnimator != null)
        {
            StartCoroutine(this.CheckTransitionIsAvaliableForMainState(mainState));
            return true;
        }

        return false;
    }

    public bool SetGuiSubState(GUISubState subState)
    {
        if (this.ObjectAnimator != null)
        {
            StartCoroutine(this.CheckTransitionIsAvaliableForSubState(subState));
        }

        // Unlike SetGuiMainState, this returns true even when there is no animator.
        return true;
    }

    private IEnumerator CheckTransitionIsAvaliableForMainState(GUIMainState newState)
    {
        if (this.ObjectAnimator != null)
        {
            this.ObjectAnimator.SetInteger("MainState", (int)newState);
            // Waits one frame so the Animator can evaluate the new parameter before IsInTransition
            // is checked; if no transition started, MainState keeps its old value.
            yield return 0;

            if (this.ObjectAnimator.IsInTransition(0))
            {
                this.MainState = newState;
                this.SubState = GUISubState.None;
            }
        }
    }

    private IEnumerator CheckTransitionIsAvaliableForSubState(GUISubState newSubState)
    {
        if (this.ObjectAnimator != null)
        {
            this.ObjectAnimator.SetInteger("SubState", (int)newSubState);
            // Also fires the StarSubState trigger; after one frame SubState becomes the new value
            // if a transition started, and None otherwise.
            this.ObjectAnimator.SetTrigger("StarSubState");
            yield return 0;

            if (this.ObjectAnimator.IsInTransition(0))
            {
                this.SubState = newSubState;
            }
            else
            {
                this.SubState = GUISubState.None;
            }
        }
    }

    public GUIMainState MainState { get; private set; }

    public GUISubState SubState { get; private set; }

    public IndependentGUIState IndependentState { get; private set; }

    public Animator ObjectAnimator { get; private set; }

    public string SpriteName { get; private set; }
}
