/*
 * Shows the player's gold and one button. A tap despawns the popup, redeems the "firstGate" reward
 * for id 0 when it is available, and opens the gold reward popup with parameter "8". When that
 * popup closes, the gold tutorial starts on the level select screen.
 */
using UnityEngine;
using Soomla.Store;

public class BuyFreeGoldPopup : SnapCenterPopup
{
    public TextCtrl GoldText;
    public Button2D BuyFree;
    public Animator TutorialContent;

    private const string GATENOTE_REWARD_ID = "firstGate";

    public override void Start()
    {
        base.Start();
        GoldText.Text = PPLSDK.GoldStore.GetGoldLeft().ToString();

        toShow = true;
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (BuyFree != null && BuyFree.ProcessInput(pressed, hold, released, ray))
        {
            TutorialContent.SetBool("Destroyed",true);
            PopupInSceneManager.inst.DespawnPopup(this);
            
            bool isFirstGate = PPLSDK.GoldStore.RewardManager.IsRewardAvailable(GATENOTE_REWARD_ID, 0);


            if (isFirstGate)
            {
                int redeemedRewardAmount = PPLSDK.GoldStore.RewardManager.RedeemReward(GATENOTE_REWARD_ID, 0);
            }

  
            // The close callback starts the tutorial whatever string it receives.
            PopupInSceneManager.inst.SpawnPopup(PopupType.BuyGoldRewardPopup, "8",              
                delegate(string x){

                LevelSelectGUI.GetInstance().StartShowGoldTutorial();
            });

            return true;
        }
        return false;
    }

}
