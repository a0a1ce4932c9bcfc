/*
 * Turns per-frame press, hold and release flags plus a pointer ray into a small button state
 * machine for a 2D sprite. ProcessInputInt checks whether the ray origin lands on this object's
 * collider, moves the state between UP, DOWN and DISABLED, and fires the virtual hooks that
 * subclasses override. A return of 1 marks a completed click, which ProcessInput turns into a
 * bool.
 */
using UnityEngine;

public class ClickItem2D : AnimatedSprite2D
{
    protected CLICK_STATE state;
    /// <summary>
    /// Set when the pointer slides off while still held, so sliding back on re-enters DOWN without
    /// a fresh press.
    /// </summary>
    public bool holdTouch;
    public bool touch;
    protected bool _isIntersectRay;

    public override void Init()
    {
        if (!initialized)
        {
            base.Init();
            Reset();
        }
    }

    public virtual void Reset()
    {
        if (state == CLICK_STATE.DISABLED)
            Play("disable");
        holdTouch = false;
        _isIntersectRay = false;
    }

    public virtual bool disabled
    {
        get { return state == CLICK_STATE.DISABLED; }
        // Clearing the flag always lands in UP, even if the item was DOWN when it was disabled.
        set { state = value ? CLICK_STATE.DISABLED : CLICK_STATE.UP; }
    }

    protected virtual void OnStateUp()
    {
    }

    protected virtual void OnStateDown()
    {
    }

    protected virtual void OnClicked()
    {
    }

    protected virtual void OnStateHold()
    {
    }

    public bool IntersectRay(Ray ray)
    {
        return sprite.GetComponent<Collider2D>().bounds.IntersectRay(ray);
    }

    public virtual bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        return ProcessInputInt(pressed, hold, released, ray) == 1;
    }

    public int ProcessInputInt(bool pressed, bool hold, bool released, Ray ray)
    {
        if (sprite != null)
        {
            // Only the x and y of the ray origin are used; OverlapPoint returns one collider at
            // that point, and a match with this object's own collider counts as a hit.
            var ray2d = new Vector2(ray.origin.x, ray.origin.y);
            var colliders = (Physics2D.OverlapPoint(ray2d));

            if (GetComponent<Collider2D>() == colliders)
            {
                if (state != CLICK_STATE.DOWN)
                {
                    // A DISABLED item never enters DOWN, so it never reports a press or a click.
                    if ((pressed || holdTouch) && state != CLICK_STATE.DISABLED)
                    {
                        touch = true;
                        state = CLICK_STATE.DOWN;
                        OnStateDown();
                        // Returns 2 for the start of a press, which is distinct from the 1 a
                        // completed click returns.
                        return 2;
                    }
                }
                else
                {
                    if (released)
                    {
                        holdTouch = false;
                        touch = false;
                        state = CLICK_STATE.UP;
                        OnClicked();
                        OnStateUp();
                        return 1;
                    }
                    else
                        OnStateHold();
                }
            }
            else
            {
                if (state == CLICK_STATE.DOWN)
                {
                    // Leaving the collider while down keeps holdTouch true unless this frame is a
                    // release, e.g. dragging off and back without lifting resumes DOWN.
                    holdTouch = !released;
                    state = CLICK_STATE.UP;
                    OnStateUp();
                }
                else if (released)
                {
                    touch = false;
                    holdTouch = false;
                }
            }
        }

        return 0;
    }

    public bool isClickHold
    {
        get { return state == CLICK_STATE.DOWN; }
    }

    public bool isIntersectRay
    {
        get { return _isIntersectRay; }
    }
}
