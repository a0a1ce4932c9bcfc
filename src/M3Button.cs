/*
 * A clickable button that hit-tests touch positions against its 2D collider and mirrors the press
 * state into Animator parameters. It reports a click when a press that began inside is released
 * inside. SetShow schedules a delayed change of the Show parameter, which Update applies. Start
 * runs Element's animator setup before Init.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class M3Button : Element
{
    protected bool isDisabled = false;
    float showDelay = 0f;
    float showTime = -1f;
    bool touch = false;
    bool show = false;

    bool clicked = false;

	public void Init ()
    {
	
	}

    public override void Start()
    {
        base.Start();

        Init();
    }

    /// <summary>
    /// return true if input good
    /// </summary>
    public bool ProcessInput(bool pressed, bool hold, bool released, Vector2 touchPos)
    {
        return ProcessInputInt(pressed, hold, released, touchPos) == 1;
    }

    /// <summary>
    /// return : 0    : not touch
    ///          1    : clicked sucessfully
    /// </summary>
    public int ProcessInputInt(bool pressed, bool hold, bool released, Vector2 touchPos)
    {
        // A disabled button neither animates nor reports clicks.
        if (isDisabled)
            return 0;

        bool overlapped = GetComponent<Collider2D>().OverlapPoint(touchPos);

        if (overlapped)
        {
            if (anim != null)
            {
                anim.SetBool("Pressed", pressed);
                anim.SetBool("Released", !hold);
            }

            // The release is checked before a new press is latched, so a press and release inside
            // in the same frame returns 0. Trace: frame 1 pressed inside sets clicked; frame 2
            // released inside returns 1.
            if(clicked)
            {
                if(released)
                {
                    return 1;
                }
            }

            if (pressed)
                clicked = true;
        }
        else
        {
            // for visual feedback
            if (anim)
            {
                anim.SetBool("Pressed", false);
                anim.SetBool("Released", true);
            }
            // Dragging outside cancels the pending click, so a later release over the button does
            // not count.
            clicked = false;
        }

        return 0;
    }

    void Update()
    {
        // A showTime of -1 means no change is pending. With a delay of 0.5 and 0.2-second frames,
        // showTime goes 0, 0.2, 0.4, 0.6 over three frames and Show is set on the fourth.
        if (showTime >= 0 && showTime <= showDelay)
        {
            showTime += M3Time.deltaTime;
        }
        else if (showTime > showDelay)
        {
            showTime = -1;
            anim.SetBool("Show", show);
        }
    }

    public void SetShow(bool show, float delay)
    {
        showDelay = delay;
        this.show = show;
        showTime = 0;
    }

    public void SetText(string text)
    {
        // An empty string leaves the label unchanged; the label is looked up at Anim/Text.
        if (!text.Equals(string.Empty))
        {
            TextCtrl tc = transform.Find("Anim").Find("Text").GetComponent<TextCtrl>();

            if (tc != null)
            {
                tc.UpdateFontType();
                tc.Text = text;
            }
        }
    }

    public bool IsShown()
    {
        return anim.GetCurrentAnimatorStateInfo(0).IsName("Idle");
    }

    public bool IsHidden()
    {
        return anim.GetCurrentAnimatorStateInfo(0).IsName("Init");
    }
}
