/*
 * Provides small effect methods for this object: alpha fades over sprites and text meshes,
 * animator triggers, random repositioning, particle playback and a countdown label. Fades and the
 * countdown run as coroutines that update once per frame. When FadeGroup is empty, Awake takes all
 * child sprites and texts as fade targets. Otherwise the targets stay unset until SetUpFadeGroup
 * runs, and it must run before FadeIn or FadeOut. The last methods move, reparent or destroy
 * specific named objects for a tutorial layout.
 */
using System;
using System.Collections;
using UnityEngine;

public class AnimationHelper : MonoBehaviour
{
    private enum FadeMode
    {
        IN,OUT
    }
    private SpriteRenderer[] sprites;
    private TextMesh[] texts;

    public Transform[] FadeGroup;
	public TextCtrl Text;
	public Button2D Button;
	
	public Transform[] RandomTransforms;
	public Vector3 MinRandPos;
	public Vector3 MaxRandPos;
	
	public ParticleSystem FireworkParticle;
    public ParticleSystem WaveParticle;	
    
    public Animator HourglassAnim;

    public TextCtrl CountdownText;
    private float countdownTime;
    private float startTime;
    
    public Animator HoldingCubes_Ctrl;
    
    public Transform Newbie2HardCodeContentGrp;

	void Awake() 
	{
        //Check First if Fade GameObject Group is Empty
        if (FadeGroup.Length == 0)
        {
            sprites = transform.GetComponentsInChildren<SpriteRenderer>();
            texts = transform.GetComponentsInChildren<TextMesh>();
        }
    }
    /// <summary>
    /// Retargets the fade to the children of one FadeGroup entry. A null entry keeps the previous
    /// targets, and an index outside the array throws.
    /// </summary>
    public void SetUpFadeGroup(int i)
    {
        if (FadeGroup[i] != null)
        {
            sprites = FadeGroup[i].GetComponentsInChildren<SpriteRenderer>();
            texts = FadeGroup[i].GetComponentsInChildren<TextMesh>();
        }
    }
    public void FadeIn(float maxTime)
    {
        StartCoroutine(FadeStep(maxTime, FadeMode.IN));
    }
    
    public void FadeOut(float maxTime)
    {
        StartCoroutine(FadeStep(maxTime, FadeMode.OUT));
    }
    
    /// <summary>
    /// remainingTime drops by frame time, and scaledTime is its share of maxTime, clamped at 0.
    /// Fading out, alpha equals scaledTime; fading in, alpha equals 1 minus it. For example, with
    /// maxTime 2 after 0.5 s, scaledTime is 0.75, so alpha is 0.75 out or 0.25 in. The frame that
    /// goes below zero sets alpha to exactly 0 or 1, then the loop ends.
    /// </summary>
    private IEnumerator FadeStep(float maxTime, FadeMode mode)
    {
        float remainingTime = maxTime;
        while (remainingTime >= 0)
        {
            remainingTime -= Time.deltaTime;
            float scaledTime = Mathf.Max(0f, remainingTime / maxTime);

            float col;
            if (mode == FadeMode.OUT)
                col = Mathf.Lerp(0.0f, 1.0f, scaledTime);
            else 
                col = Mathf.Lerp(1.0f, 0.0f, scaledTime);

            // Only alpha is replaced; each renderer keeps its own RGB.
            foreach (var s in sprites)
                s.color = new Color(s.color.r, s.color.g, s.color.b, col);
            foreach (var t in texts)
                t.color = new Color(t.color.r, t.color.g, t.color.b, col);

            yield return null;
        }
    }
    
    public void SetTrigger(string str)
    {
        // Expects an Animator on this same object and looks it up on every call.
        var animator = transform.GetComponent<Animator>();
        animator.SetTrigger(str);
    }

    public void SetText(string str)
    {
        if(this.Text != null)
            this.Text.Text = str;
    }

    public void InitButton()
    {
        // Enables the button's 2D collider and fires Initialized on the Animator of its child
        // named Anim.
        this.Button.GetComponent<BoxCollider2D>().enabled = true;
        this.Button.transform.Find("Anim").GetComponent<Animator>().SetTrigger("Initialized");
    }

    public void DoRandomPos()
    {
        // Each axis gets its own uniform value between MinRandPos and MaxRandPos, set in local
        // space.
        foreach(var r in RandomTransforms)
        {
            r.localPosition = new Vector3 (
                UnityEngine.Random.Range(MinRandPos.x, MaxRandPos.x),
                UnityEngine.Random.Range(MinRandPos.y, MaxRandPos.y),
                UnityEngine.Random.Range(MinRandPos.z, MaxRandPos.z)
            );
        }
    }
    
    public void PlayParticleFirework()
    {
        FireworkParticle.Play();
    }
    
    public void PlayParticleWave()
    {
        WaveParticle.Play();
    }
    
    public void StartRotateHourglass()
    {
        HourglassAnim.SetTrigger("StartDragging");
    }
    
    public void StopRotateHourglass()
    {
        HourglassAnim.SetTrigger("Drop");
    }
    
    public void CountdownSetTime(float sec)
    {
        // Stores the value and refreshes the label at once, without starting the countdown.
        countdownTime = sec;
        SetTime();
    }
    
    public void StartHoldingCubeIndicator()
    {
        HoldingCubes_Ctrl.SetTrigger("Hold4Sec");    
    }
    
    /// <summary>
    /// Formats countdownTime as its whole part, a dot and two digits of its fraction. For 3.25, t
    /// is 195 and min is 3; t % 60 is 15, and 15 / 0.6 gives 25, so the label reads 3.25. A value
    /// under 10 is zero-padded to two digits.
    /// </summary>
    private void SetTime()
    {
        float t = countdownTime * 60f;
        
        string minStr;
        var min = Mathf.Floor(t / 60);
        minStr = min.ToString();
        
        int sec = (int) (t % 60 * (1/ 0.6f));
        string secStr = string.Empty + sec;
        if (sec < 10) 
            secStr = "0" + sec;
            
        CountdownText.Text = minStr + "." + secStr;
    }
    
    public void CountdownStartTimer()
    {
        // The coroutine is started by name, so StopCoroutine with the same string can halt it.
        StartCoroutine("CountdownCoroutine");
    }
    
    private IEnumerator CountdownCoroutine()
    {
        // Subtracts frame time each frame and clamps at zero, so the label never shows a negative
        // value.
        while (countdownTime > 0)
        {
            countdownTime -= Time.deltaTime;
            if (countdownTime <= 0)
            {
                countdownTime = 0;
            }
            
            SetTime();
            yield return null;
        }

        countdownTime = 0; // clear for dangling small number
        SetTime();
    }
    
    // start of context specific work

    public void HardCode_NewbieMaskChangeLayer(string str)
    {
        // Moves the named child to the Default layer and sets its local z to 220, keeping x and y.
        // A missing child throws.
        var arrow = transform.Find(str);
        arrow.gameObject.layer = LayerMask.NameToLayer("Default");
        arrow.localPosition = new Vector3(arrow.localPosition.x, arrow.localPosition.y, 220);
    }
    
    public void HardCode_SetArrowGrpOffset()
    {
        var src = transform.Find("Mask2");
        var dest = transform.Find("ContentGrp");
        // Places ContentGrp at Mask2's local x and y plus fixed offsets of 462 and 432, keeping
        // ContentGrp's own z.
        dest.localPosition = new Vector3(src.localPosition.x+462, src.localPosition.y+432, dest.localPosition.z);
    }
    
    public void HardCode_ChangeParentToRoot()
    {
        // Moves this object's parent directly under the hierarchy root, with this object still
        // attached to it.
        transform.parent.parent = transform.root;
    }
    
    public void HardCode_ShowObjectiveDisplayOnBlackOverlay(int isShow)
    {
        // Only an argument of exactly 1 passes true; any other value passes false.
        GUIManager.inst.ShowObjectiveDisplayOnBlackOverlay(isShow.Equals(1));
    }
    
    public void HardCode_SelfTerminate()
    {
        // Destroys the parent object, which takes this object with it.
        Destroy(transform.parent.gameObject);
    }
    
    public void HardCode_DestroyChapterGateTutorial()
    {
        transform.parent.GetComponent<Element>().Destroy();
    }

    public void Hardcode_Newbie2NewContentPosition()
    {
        if (Main.IsLandscape())
        {
            Newbie2HardCodeContentGrp.localPosition = new Vector3(420f,-136f, -1f);
        }
        else
        {
            Newbie2HardCodeContentGrp.localPosition = new Vector3(265f,-65f, -1f);
        }
    }
}
