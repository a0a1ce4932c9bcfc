/*
 * Drives an on-screen heart counter and its refill timer from the user's item controller. Start
 * reads the heart count and slot mode, draws the hearts without counting-up, and sets the timer's
 * initial visibility. Each frame while IsActive, UpdateHeart refreshes the countdown text, shows
 * or hides the timer only when its state flips, and passes a count clamped to the slot maximum to
 * HighlightHearts. HighlightHearts compares that count with previousHeart and animates only the
 * difference. ProcessInput lets a caller route touches to the add-hearts button, which opens a
 * refill popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class HeartBar : MonoBehaviour {
    public Transform HeartGroup;
    public TextCtrl TimeText;
    public TextCtrl HeartText;
    public Button2D AddHeartsButton;
    public bool IsActive = true;

    private UserItemController userItemController;

    private Animator timerAnimator;
    private AnimationHelper helper;
    private bool isTimerShowing = false;
	private bool isUseExtraMaxHeart = false;

	/// <summary>
	/// Holds the last raw heart count read from the controller; previousHeart holds the last count
	/// actually drawn.
	/// </summary>
	private int  currentHeart       = -1;
	private int  previousHeart      = 5;

	protected bool isRunningHeart = false;

    public void Init() {
    }

    void Start() {
        if (HeartGroup == null) {
            Debug.LogWarning("No Heart Group assigned to Heart Bar");
            return;
        }

        // Runs before the first HighlightHearts so the extra-slot mode is known when the hearts
        // are first drawn.
        UpdateMaxHeartNumber();

        timerAnimator = transform.Find("TimeGrp").Find("Anim").GetComponent<Animator>();
        userItemController = UserItemHandler.GetInstance().Controller;

        currentHeart = userItemController.Hearts;
        HighlightHearts(currentHeart, true);

        helper = timerAnimator.gameObject.GetComponent<AnimationHelper>();
        // A full bar fades the timer out at once (zero duration); otherwise the timer is marked
        // visible and UpdateHeart fills in its text straight away instead of waiting a frame.
        if (userItemController.IsHeartFull()) {
            helper.FadeOut(0f);
            isTimerShowing = false;
        } else {
            isTimerShowing = true;
            UpdateHeart();
        }
    }

    void Update() {
        if(IsActive) 
            UpdateHeart();
    }

    public void UpdateMaxHeartNumber(){
        // Only ever switches the flag on; a slot count that later drops does not turn it back off.
        if(UserItemHandler.GetInstance().Controller.GetHeartSlotCount() == PPLSDKConfig.inst.ExtraHeartSlot){
            isUseExtraMaxHeart = true;
        }
    }

    void UpdateHeart() {
        if (TimeText == null && HeartGroup == null)
            return;

        System.TimeSpan timeToNewHeart = userItemController.GetTimeToNextHeartFulfilment();

        // The timer counts only while a positive wait remains and hearts are not full. Seconds is
        // shown plus one, so 89.4 s left gives Minutes 1, Seconds 29 and the text "+1 in 01:30".
        if (timeToNewHeart != System.TimeSpan.Zero && !userItemController.IsHeartFull() && timeToNewHeart.TotalSeconds >= 0) {
            // The animator triggers fire only on a change of visibility, not every frame.
            if(!isTimerShowing){
                timerAnimator.SetTrigger("play");
                timerAnimator.SetBool("show", true);
                isTimerShowing = true;
            }
            TimeText.Text = "+1 in " + System.String.Format("{0:00}:{1:00}", timeToNewHeart.Minutes, timeToNewHeart.Seconds+1);
        } else {
            if(isTimerShowing){
                timerAnimator.SetTrigger("play");
                timerAnimator.SetBool("show", false);
                isTimerShowing = false;
            }
            TimeText.Text = "+1 in " + System.String.Format("{0:00}:{1:00}", 0, 0);
        }
        if (isUseExtraMaxHeart) {
            updateTimeAndShowHeartData(GameConfig.inst.ExtraTicketSlot);
        }
        else {
            updateTimeAndShowHeartData(GameConfig.inst.HeartSlot);
        }
    }

    public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray) {
        
        // Returns true when the button consumed the input, so the caller can stop handing it on.
        if(AddHeartsButton != null && AddHeartsButton.ProcessInput(pressed, hold, released, ray)){

            BriefPopup briefPopup = null;

            // The brief popup is looked up before the refill popup is spawned, while it is still
            // the latest one.
            if(PopupInSceneManager.inst.GetLatestPopupName() == PopupType.BriefPopup)
                briefPopup = (BriefPopup)PopupInSceneManager.inst.GetPopupByType(PopupType.BriefPopup);
            
            HeartRefillPopup popup = (HeartRefillPopup)PopupInSceneManager.inst.SpawnPopup(PopupType.HeartRefillPopup, "HeartBar", null);
            
            // fill up all hearts
            if(popup != null) popup.setMode(HeartRefillPopup.HeartRefillPopupMode.FillUpHeartsMode);

            // reset all selected booster and gold when replaced with HeartRefillPopup
            if(briefPopup != null) popup.SetupBriefPopupCallBack(briefPopup.ResetAllSelectedBoosterAndGold);
                
            // do not consider any more input
            return true;
        }
        return false;
    }
	
	private void updateTimeAndShowHeartData(int maxHeart){
		currentHeart = userItemController.Hearts;
		int tempCurrentHeart = currentHeart;
		// A count above maxHeart is drawn as maxHeart; a full bar at or under it forces the timer
		// text to 00:00.
		if (userItemController.Hearts <= maxHeart) {
            if (userItemController.IsHeartFull()) {
                TimeText.Text = "+1 in " + System.String.Format("{0:00}:{1:00}", 0, 0);
            }
		} else if (userItemController.Hearts > maxHeart) {
			tempCurrentHeart = maxHeart;
		}
		HighlightHearts(tempCurrentHeart);
	}

	protected virtual void HighlightHearts(int count, bool isFirstSetup = false){
		// Nothing is redrawn when the count is unchanged, so calling this every frame is cheap.
		if (previousHeart == count) return;
		
		// When extra slots are in use and the count passes the normal slot number, no animation
		// plays but previousHeart still moves to count.
		if (isUseExtraMaxHeart && count > GameConfig.inst.HeartSlot) {
			///do nothing
		}
		else {
			if (previousHeart > count) {
				if (isFirstSetup) {
					for (int i = count; i < previousHeart; i++) {
						HeartGroup.GetChild(i).GetComponent<Animation>().Play("heart_hide");
					}
				}
				else {
                    // From 5 drawn down to 3, children 3 and 4 play "heart_spent4" and
                    // "heart_spent5", each only if its index is under the slot count.
                    for (int i = count; i < previousHeart; i++) {
                        Debug.Log("HighlightHearts :I = " + i);
                        if(!isUseExtraMaxHeart && i < UserItemHandler.GetInstance().Controller.GetHeartSlotCount())
                            HeartGroup.GetChild(i).GetComponent<Animation>().Play("heart_spent" + (i + 1));
                    }
				}
			} else if (previousHeart < count) {
				StartCoroutine(CountingUpHearts(previousHeart, count));
			}
		}
		
		previousHeart = count;
	}

	/// <summary>
	/// Plays "heart_get" on each child from previousHeart up to count minus one, 0.1 s apart;
	/// isRunningHeart stays true for the whole run.
	/// </summary>
	protected virtual IEnumerator CountingUpHearts(int previousHeart, int count){
		isRunningHeart = true;
		for (int i = previousHeart; i < count; i++) {
			Debug.Log("CountingUpHearts :I = " + i);
            if(!isUseExtraMaxHeart && i < UserItemHandler.GetInstance().Controller.GetHeartSlotCount()) {
				HeartGroup.GetChild(i).GetComponent<Animation>().Play("heart_get");
			} 
			else if(isUseExtraMaxHeart) {
				HeartGroup.GetChild(i).GetComponent<Animation>().Play("heart_get");
			}
			yield return new WaitForSeconds(.1f);
		}
		isRunningHeart = false;
		yield return null;
	}
}
