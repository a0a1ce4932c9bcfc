/*
 * Minimal side-snapping popup that shows on Start and despawns, logging the click, when the
 * inherited close button reports a hit. No other input is consumed.
 */
using UnityEngine;

public class SampleSnapSidePopup : SnapSidePopup 
{
    public override void Start()
    {
        base.Start();
        
        toShow = true;
    }

	
    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        
        if (buttonClose != null)
        {
            if (buttonClose.ProcessInput(pressed, hold, released, ray))
            {
                Debug.Log("Click Check : Clicked");
                PopupInSceneManager.inst.DespawnPopup(this, false);
                return true;
            }
        }

        return false;
    }
}
