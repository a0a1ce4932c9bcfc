/*
 * Shows the purchased gold amount passed as the Init parameter and plays a sound on open. Either
 * button closes it, sending "closed" to its opener before despawning.
 */
using UnityEngine;

public class BuyGoldRewardPopup : FoldingPopup
{
  public tk2dTextMesh AmountText;
  public Button2D ButtonOK;
  public Button2D ButtonClose;

  public override void Init(string param)
  {
    if (AmountText != null)
    {
      AmountText.text = param;
    }

    base.Init(param);
  }

  public override void Start()
  {
    base.Start();
      toShow = true;

    AudioManager.inst.PlaySound(1005, 0);
  }

  public override void Update()
  {
    base.Update();
  }

  private void UpdateLayout()
  {
    // Centers the popup in scene units by dividing half the screen size by Main.APP_SCALE; a
    // 1080x1920 screen with scale 2 gives (270, 480).
    this.transform.localPosition = new Vector3(Screen.width / (2f * Main.APP_SCALE),
        Screen.height / (2f * Main.APP_SCALE), transform.localPosition.z);
  }

  public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
  {
    if ((ButtonOK != null && ButtonOK.ProcessInput(pressed, hold, released, ray)) ||
      (ButtonClose != null && ButtonClose.ProcessInput(pressed, hold, released, ray)))
    {
      if(callback != null) callback("closed");
      PopupInSceneManager.inst.DespawnPopup(this, false);      
      return true;
    }

    return false;
  }
}
