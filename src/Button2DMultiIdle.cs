/*
 * Button2D variant that checks for an Anim child on start, feeds Pressed and Released to the
 * animator while the ray's origin is over its 2D collider, and reports 1 only when a press and a
 * later release both land on it. SetPlayStopIdle switches the animator between idle behaviours
 * through GotoStopIdle.
 */
using UnityEngine;

public class Button2DMultiIdle : Button2D
{
	bool touch;
	bool show;
	bool clicked;

    public void Init()
    {
        // Without an Anim child it returns before Reset and leaves initialized false, so a later
        // call searches again.
        if (initialized == false)
        {
            var bobGO = gameObject.transform.Find("Anim");            
            if (bobGO == null)
            {
                return;
            }

            initialized = true;
        }

        Reset();
    }

    public override void Start()
    {
        base.Start();
        Init();

        anim.SetBool("DoLeadingAnimation", DoLeadingAnimation);
    }

    /*
     * return : 1 if released
     */
    public int ProcessInputInt(bool pressed, bool hold, bool released, Ray ray)
    {
        if (_disabled)
        {
            return 0;
        }

        var origin = (Vector2)ray.origin;
        var overlap = GetComponent<Collider2D>().OverlapPoint(origin);
        if (overlap)
        {
            // ani
            if (anim != null)
            {
                anim.SetBool("Pressed", pressed);
                anim.SetBool("Released", !hold);
            }

            if (clicked)
            {
                if (released)
                {
                    return 1;
                }
            }
            else
            {
                if (pressed)
                {
                    clicked = true;
                }
            }
        }
        else
        {
            if (anim)
            {
                anim.SetBool("Pressed", false);
                anim.SetBool("Released", true);
            }
            // Sliding off the collider clears clicked, so a release back over it counts only after
            // a fresh press there.
            clicked = false;
        }

        return 0;
    }

    public void SetPlayStopIdle(bool shouldPlayStopIdle){
        anim.SetBool ("GotoStopIdle", shouldPlayStopIdle);
        anim.CrossFade ("IdleSort",0);
    }
}
