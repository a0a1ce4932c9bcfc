/*
 * Places the top heart panel and chooses which of its two heart bars is visible. Start positions
 * it and picks the bar once; later layout changes move it again whenever Main.doUpdateLayout is
 * set, and owners can call UpdateSwitchHeartBar again after boosters change. Hide and show either
 * snap the inner "Anim" child into place or play its slide animations.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

public class HeartMainPanel : MonoBehaviour {
    public Transform NormalHeartBar;
    public Transform ExtraHeartBar;

    private Transform Anim;
    // Use this for initialization
    void Start () {
        Anim = transform.Find("Anim");
        UpdateLayout();

        UpdateSwitchHeartBar();
    }
	
    void UpdateLayout() {
        // Anchors the panel at top centre in scaled units: a 1080x1920 screen with APP_SCALE 2
        // gives (270, 960), keeping the current z.
        transform.localPosition = new Vector3(Screen.width/2/Main.APP_SCALE, Screen.height/Main.APP_SCALE, transform.localPosition.z);
    }
	// Update is called once per frame
	void Update () {

        if (Main.doUpdateLayout) {
            UpdateLayout();
        }
    }

    public void UpdateSwitchHeartBar()
    {
        List<string> permanentBoosters = Enumerable.ToList<string>(UserProgressHandler.GetInstance().Controller.GetPermanentBoosters());
        // Exactly one bar is active: the extra bar when the plus-max-heart permanent booster is
        // owned, the normal bar otherwise.
        if (permanentBoosters.Contains(BoosterData.PermanentBoosterDict[BoosterTypeDef.PlusMaxHeart]))
        {
            ExtraHeartBar.gameObject.SetActive(true);
            NormalHeartBar.gameObject.SetActive(false);
        }
        else
        {
            ExtraHeartBar.gameObject.SetActive(false);
            NormalHeartBar.gameObject.SetActive(true);
        }
    }

    public void HidePanel(bool skipAnimation = false) {
        if(skipAnimation)
            Anim.localPosition = new Vector3(0f, 400f, 0f);
        else 
            Anim.GetComponent<Animation>().Play("BARtop-Out");
    }

    public void ShowPanel(bool skipAnimation = false) {
        // A pending sequence event takes precedence and decides the display, whatever
        // skipAnimation says.
        if(SequenceManager.IsAssetShouldPlayFromSequenceEvent(transform, "HeartMainPanel", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false))){
            SequenceManager.SetDisplayForAsset(transform, "HeartMainPanel", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId(false));
        } else if(skipAnimation)
            Anim.localPosition = new Vector3(0f, 0f, 0f);
        else 
            Anim.GetComponent<Animation>().Play("BARtop-In");
    }
}
