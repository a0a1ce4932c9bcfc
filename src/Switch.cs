/*
 * A slide toggle built on Button whose knob moves along x between -42 (off) and 42 (on).
 * ProcessInput tracks pointer rays each frame: a press on the knob lets OnStateHold drag it under
 * the pointer, and on release the state either settles on the side the knob ends on or flips. A
 * press and release on the background track also flips it. After any change finishedChanging goes
 * false and Update slides the knob toward the chosen side at moveSpeed, and new presses on the
 * knob are taken only once that slide ends.
 */
using UnityEngine;

public class Switch : Button
{
    protected SWITCH_STATE switchState = SWITCH_STATE.ON;
    private tk2dSprite spriteBG;
    private bool bgTouch = false;
    private float offsetX;
    /// <summary>
    /// The parent's parent x scale, used with Main.APP_SCALE to turn a screen-pixel drag into local
    /// units.
    /// </summary>
    private float scale;
    private string kind;
    /// <summary>
    /// Becomes true once the knob has been dragged within 35 of centre or the pointer has left it;
    /// on release, true picks OnStateUp (state by side) over OnClicked (flip).
    /// </summary>
    private bool outYet = true;

    public override bool disabled
    {
        get
        {
            return state == CLICK_STATE.DISABLED;
        }
        set
        {
            state = value ? CLICK_STATE.DISABLED : CLICK_STATE.UP;
            // Re-enabling plays the clip for the current side.
            Play(value ? "disable" : switchState == SWITCH_STATE.ON ? "on up" : "off up");
        }
    }

    public override void Init()
    {
        sprite = transform.GetComponent<tk2dSprite>();
        spriteBG = transform.Find("SlideTap").GetComponent<tk2dSprite>();
        scale = transform.parent.parent.localScale.x;
        initialized = true;
        switchState = SWITCH_STATE.ON;
    }

    public void AddVar(string kind, bool val)
    {
        this.kind = kind;
        if (val)
        {
            switchState = SWITCH_STATE.ON;
            // Sets the knob straight to its end with no slide; finishedChanging is left as it is.
            transform.localPosition = new Vector3(42f, 0f, -1f);
        }
        else
        {
            switchState = SWITCH_STATE.OFF;
            transform.localPosition = new Vector3(-42f, 0f, -1f);
        }
    }

    protected override void OnStateUp()
    {
        if (transform.localPosition.x > 0f)
            switchState = SWITCH_STATE.ON;
        else
            switchState = SWITCH_STATE.OFF;
    }

    protected override void OnStateDown()
    {
    }
    bool finishedChanging = true;
    float moveSpeed = 300f;

    protected override void OnStateHold()
    {
        // offsetX, taken at the press, keeps the grab point under the pointer. Example: if the
        // knob sat 20 px right of its parent when pressed and the pointer then moves 10 px right,
        // posX is 30 px, which at a combined scale of 0.5 gives 60 and is clamped to 42.
        float posX = Input.mousePosition.x - offsetX - this.transform.parent.position.x;
        posX /= scale * Main.APP_SCALE;
        if (posX > 0)
        {
            if (posX > 42f)
                posX = 42f;
        }
        else
        {
            if (posX < -42f)
                posX = -42f;
        }

        // Dragging the knob to within 35 of centre marks it as moved, so the release will settle
        // by side instead of flipping.
        if (Mathf.Abs(posX) < 35f)
            outYet = true;
        transform.localPosition = new Vector3(posX, 0f, -1f);
    }

    protected override void OnClicked()
    {
        switchState = switchState == SWITCH_STATE.ON ? SWITCH_STATE.OFF : SWITCH_STATE.ON;
    }

    public bool IsOn
    {
        get
        {
            return switchState == SWITCH_STATE.ON;
        }
        set
        {
            if (value)
                On();
            else
                Off();
        }
    }

    private void On()
    {
        switchState = SWITCH_STATE.ON;
        finishedChanging = false;
    }

    private void Off()
    {
        switchState = SWITCH_STATE.OFF;
        finishedChanging = false;
    }

    public override void Update()
    {
        // Runs only while not pressed; the knob moves moveSpeed units per second, so a full
        // 84-unit slide takes about 0.28 s.
        if(state == CLICK_STATE.UP && !finishedChanging)
        {
            if (switchState == SWITCH_STATE.ON)
            {
                Vector3 lP = this.transform.localPosition;
                if (lP.x < 42f)
                    this.transform.localPosition = new Vector3(this.transform.localPosition.x + moveSpeed * Time.deltaTime, 0f, -1f);
                else
                    finishedChanging = true;
            }
            else
            {
                Vector3 lP = this.transform.localPosition;
                if (lP.x > -42f)
                    this.transform.localPosition = new Vector3(this.transform.localPosition.x - moveSpeed * Time.deltaTime, 0f, -1f);
                else
                    finishedChanging = true;
            }
        }
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (sprite != null)
        {
            if ((_isIntersectRay = sprite.GetComponent<Collider>().bounds.IntersectRay(ray)) == true)
            {
                if (state != CLICK_STATE.DOWN)
                {
                    if (pressed || holdTouch)
                    {
                        // A press that arrives mid-slide is ignored until Update finishes the
                        // move.
                        if (finishedChanging)
                        {
                            state = CLICK_STATE.DOWN;
                            OnStateDown();
                            outYet = false;
                            // Screen x of the pointer relative to the knob, used by OnStateHold
                            // while dragging.
                            offsetX = Input.mousePosition.x - transform.position.x;
                        }
                    }
                }
                else // state is down
                {
                    if (released)
                    {
                        holdTouch = false;
                        state = CLICK_STATE.UP;
                        if (finishedChanging)
                        {
                            if(outYet)
                                OnStateUp();
                            else
                                OnClicked();
                            // Starts Update's slide toward whichever side the state now names.
                            finishedChanging = false;
                        }
                        return true;
                    }
                    else
                    {
                        OnStateHold();
                    }
                }
            }
            else
            {
                if (state == CLICK_STATE.DOWN)
                {
                    // The pointer has left the knob, so this release always settles by position.
                    outYet = true;
                    if (released)
                    {
                        holdTouch = false;
                        state = CLICK_STATE.UP;
                        if (outYet)
                            OnStateUp();
                        else
                            OnClicked();
                        finishedChanging = false;
                        return true;
                    }
                    else
                    {
                        OnStateHold();
                    }
                }
                else
                {
                    if (released)
                    {
                        holdTouch = false;
                        outYet = false;
                        // A background tap flips the switch only if both the press and the release
                        // hit the track and no slide is running.
                        if (spriteBG != null && bgTouch)
                        {
                            if ((_isIntersectRay = spriteBG.GetComponent<Collider>().bounds.IntersectRay(ray)) == true)
                            {
                                if (finishedChanging)
                                {
                                    finishedChanging = false;
                                    OnClicked();
                                }
                            }
                        }
                        bgTouch = false;
                    }
                    else if (pressed)
                    {
                        if (spriteBG != null)
                        {
                            if ((_isIntersectRay = spriteBG.GetComponent<Collider>().bounds.IntersectRay(ray)) == true)
                            {
                                bgTouch = true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }
}
