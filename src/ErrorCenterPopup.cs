/*
 * Centered error popup. Pressing either the close button or the connect button despawns it, and
 * nothing else happens.
 */
using UnityEngine;

public class ErrorCenterPopup : SnapCenterPopup {
	public Button2D buttonConnect;
	public Button2D buttonClose;

	public TextCtrl DetailText;
	public TextCtrl TitleText;

	public override void Start() {
		base.Start();
		toShow = true;
	}

	public override bool ProcessInput(bool pressed, bool hold, bool released,Ray ray) {
		if(buttonClose != null && buttonClose.ProcessInput(pressed,hold, released,ray)) {
			PopupInSceneManager.inst.DespawnPopup(this, false, false);
			return true;
		}

		// Connect does the same despawn as close. This class does not attempt any reconnection.
		if(buttonConnect != null && buttonConnect.ProcessInput(pressed,hold, released,ray)) {
			PopupInSceneManager.inst.DespawnPopup(this, false, false);
			return true;
		}

		return false;
	}
}
