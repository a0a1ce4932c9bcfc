/*
 * Drives a three-star progress gauge in which each star has a mask child, moved upward in
 * proportion to progress toward that star's target score, and an Animator whose isShow flag
 * reveals the star. Init stores the three targets and runs Start's child lookup once. SetPercent
 * fills the masks and raises each isShow only the first time its star is earned, until
 * ResetVariables clears those flags, the score and the masks. BriefPopupSetStar and
 * WinPopupSetStar show the earned stars for popups, the latter revealing them one by one a quarter
 * second apart, and the Animator controller follows Main's landscape check whenever Main asks for
 * a layout update.
 */
using UnityEngine;
using System.Collections;

public class StarGauge : MonoBehaviour
{
    private Transform mask1, mask2, mask3;
    private SpriteRenderer star1, star2, star3;
    private int targetScore1, targetScore2, targetScore3;
    private int score;
    /// <summary>
    /// Set once a star's isShow has been raised, so later SetPercent calls do not raise it again;
    /// only ResetVariables clears these.
    /// </summary>
    private bool justGetStar1 = false, justGetStar2 = false, justGetStar3 = false;
    private bool getStar1 = false, getStar2 = false, getStar3 = false;
    private Animator star1Anim, star2Anim, star3Anim;
    private bool isInit = false;

    [SerializeField]
    private RuntimeAnimatorController PortraitAnimCtrl;
    [SerializeField]
    private RuntimeAnimatorController LandscapeAnimCtrl;
    [SerializeField]
    private bool IgnoreControllerSwitch;

    void Start()
    {
        // Init may already have run this, so the guard stops a second lookup.
        if (this.isInit)
            return;

        // Expects children Star1, Star2 and Star3, each holding a mask child and a star_full
        // child; the masks start at the empty position.
        mask1 = this.transform.Find("Star1").Find("mask");
        mask2 = this.transform.Find("Star2").Find("mask");
        mask3 = this.transform.Find("Star3").Find("mask");
        if(mask1 != null)
            mask1.localPosition = new Vector3(0f, 0f, 0f);
        if(mask2 != null)
            mask2.localPosition = new Vector3(0f, 0f, 0f);
        if (mask3 != null)
            mask3.localPosition = new Vector3(0f, 0f, 0f);

        star1 = this.transform.Find("Star1").Find("star_full").GetComponent<SpriteRenderer>();
        star2 = this.transform.Find("Star2").Find("star_full").GetComponent<SpriteRenderer>();
        star3 = this.transform.Find("Star3").Find("star_full").GetComponent<SpriteRenderer>();

        star1Anim = this.transform.Find("Star1").GetComponent<Animator>();
        star2Anim = this.transform.Find("Star2").GetComponent<Animator>();
        star3Anim = this.transform.Find("Star3").GetComponent<Animator>();

        UpdateLayout();

        isInit = true;
    }

    /// <summary>
    /// The three targets are read from indexes 0 to 2, so the array needs at least three entries;
    /// Start runs here if it has not yet.
    /// </summary>
    public void Init(int[] targetScore)
    {
        this.targetScore1 = targetScore[0];
        this.targetScore2 = targetScore[1];
        this.targetScore3 = targetScore[2];

        if (!isInit)
            Start();
    }

    public bool IsGet3Star(int currentScore)
    {
        return currentScore >= this.targetScore3;
    }

    void UpdateLayout()
    {
        if (!this.IgnoreControllerSwitch)
        {
            star1Anim.runtimeAnimatorController = Main.IsLandscape() ? this.LandscapeAnimCtrl : this.PortraitAnimCtrl;
            star2Anim.runtimeAnimatorController = Main.IsLandscape() ? this.LandscapeAnimCtrl : this.PortraitAnimCtrl;
            star3Anim.runtimeAnimatorController = Main.IsLandscape() ? this.LandscapeAnimCtrl : this.PortraitAnimCtrl;
        }
    }

    void Update()
    {
        if (Main.doUpdateLayout)
        {
            UpdateLayout();
        }
    }

    public void SetPercent(int score)
    {
        getStar1 = getStar2 = getStar3 = false;

        // The earned flags are cleared before this check, so a repeated score leaves all three
        // false without touching the masks or animations.
        if (this.score == score)
            return;

        this.score = score;

        if (score >= targetScore3)
        {
            SetMaskPositionByPercent(mask1, 1);
            SetMaskPositionByPercent(mask2, 1);
            SetMaskPositionByPercent(mask3, 1);
            getStar1 = getStar2 = getStar3 = true;
        }
        else if (score >= targetScore2)
        {
            SetMaskPositionByPercent(mask1, 1);
            SetMaskPositionByPercent(mask2, 1);
            // Partial fill of the third star: with targets 100, 200 and 300 and a score of 250,
            // the fraction is (250-200)/(300-200) = 0.5.
            SetMaskPositionByPercent(mask3, (float)(score - targetScore2) / (float)(targetScore3 - targetScore2));
            getStar1 = getStar2 = true;
        }
        else if (score >= targetScore1)
        {
            SetMaskPositionByPercent(mask1, 1);
            SetMaskPositionByPercent(mask2, (float)(score - targetScore1) / (float)(targetScore2 - targetScore1));
            SetMaskPositionByPercent(mask3, 0);
            getStar1 = true;
        }
        else
        {
            // Below the first target, the first mask fills from zero: a score of 30 against a
            // target of 100 gives 0.3.
            SetMaskPositionByPercent(mask1, (float)score / (float)targetScore1);
            SetMaskPositionByPercent(mask2, 0);
            SetMaskPositionByPercent(mask3, 0);
        }

        if (getStar1 && !justGetStar1)
        {
            justGetStar1 = true;
            if (star1Anim != null)
                star1Anim.SetBool("isShow", true);
        }
        if (getStar2 && !justGetStar2)
        {
            justGetStar2 = true;
            if (star2Anim != null)
                star2Anim.SetBool("isShow", true);
        }
        if (getStar3 && !justGetStar3)
        {
            justGetStar3 = true;
            if (star3Anim != null)
                star3Anim.SetBool("isShow", true);
        }
    }

    public void BriefPopupSetStar(int score)
    {
        star1.gameObject.SetActive(false);
        star2.gameObject.SetActive(false);
        star3.gameObject.SetActive(false);
        if (score >= targetScore1)
        {
            star1.gameObject.SetActive(true);
        }
        if (score >= targetScore2)
        {
            star2.gameObject.SetActive(true);
        }
        if (score >= targetScore3)
        {
            star3.gameObject.SetActive(true);
        }
    }

    void SetMaskPositionByPercent(Transform mask, float percent, bool isOnlyShowFullStar = false)
    {
        if (isOnlyShowFullStar)
        {
            percent = Mathf.Floor(percent);
        }
        // The mask moves up 143 units per full star, so 0.5 moves it up 71.5; with
        // isOnlyShowFullStar the fraction is floored to a whole star.
        mask.localPosition = new Vector3(0f, 143f * percent, 0f);
    }
	
	public int WinPopupSetStar(int score){
		int star = 0;
		if (score >= targetScore1){
			star++;
		}
		if (score >= targetScore2){
			star++;
		}
		if (score >= targetScore3){
			star++;
		}
		
		// The star count is returned at once, while the reveal animations run afterwards in a
		// coroutine.
		this.StartCoroutine(WinPopupSetStarCoroutine(score));
		
		return star;
	}
	
	IEnumerator WinPopupSetStarCoroutine(int score){
		if (score >= targetScore1){
			// Each earned star waits 0.25 s after the previous one, so three stars finish
			// revealing after 0.75 s.
			yield return new WaitForSeconds(0.25f);
			if (star1Anim != null)
				star1Anim.SetBool("isShow", true);
		}
		if (score >= targetScore2){
			yield return new WaitForSeconds(0.25f);
			if (star2Anim != null)
				star2Anim.SetBool("isShow", true);
		}
		if (score >= targetScore3){
			yield return new WaitForSeconds(0.25f);
			if (star3Anim != null)
				star3Anim.SetBool("isShow", true);
		}
	}

	public void ResetVariables()
	{
	    this.justGetStar1 = this.justGetStar2 = this.justGetStar3 = false;
        this.score = 0;
        if (star1Anim != null)
            star1Anim.SetBool("isShow", false);
        if (star2Anim != null)
            star2Anim.SetBool("isShow", false);
        if (star3Anim != null)
            star3Anim.SetBool("isShow", false);

        // Zero is the empty mask position.
        this.mask1.localPosition = Vector3.zero;
        this.mask2.localPosition = Vector3.zero;
        this.mask3.localPosition = Vector3.zero;
    }
}
