/*
 * Variant heart bar for the larger slot count that keeps the base bar's timer and input handling
 * and replaces only how the hearts are drawn. Its own previousHeart starts at 8, so the first
 * setup hides children from the current count up to index 7, and losses play the "heart_spent_ex"
 * clips.
 */
using UnityEngine;
public class HeartBarExtra : HeartBar {
	private UserItemController userItemController;

	private Animator timerAnimator;
	private AnimationHelper helper;
	private bool isTimerShowing = false;
	private bool isUseExtraMaxHeart = false;

	private int  currentHeart       = -1;
	private int  previousHeart      = 8;

	protected override void HighlightHearts(int count, bool isFirstSetup = false) {
		if (previousHeart == count) return;

		if (isUseExtraMaxHeart && count > GameConfig.inst.ExtraTicketSlot) {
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
                    for (int i = count; i < previousHeart; i++) {
                        // Unlike the base bar, every child in the range plays a clip here, with no
                        // slot-count check.
                        HeartGroup.GetChild(i).GetComponent<Animation>().Play("heart_spent_ex" + (i + 1));
					}
				}
			} else if (previousHeart < count) {
				StartCoroutine(CountingUpHearts(previousHeart, count));
			}
		}
		
		previousHeart = count;
	}
}
