/*
 * Side popup that sets a fixed English error message in Start. Its close button despawns it.
 */
using UnityEngine;

public class ErrorPopup : SnapSidePopup {
	
	public TextCtrl TextErrorMessage;

	public override void Start(){
		base.Start();
		toShow = true;
		TextErrorMessage.Text = "We are sorry. Something went wrong";
	}

	public override bool ProcessInput(bool pressed, bool hold, bool released,Ray ray) {
		if(buttonClose != null && buttonClose.ProcessInput(pressed,hold, released,ray)) {
			PopupInSceneManager.inst.DespawnPopup(this, false, false);
			return true;
		}
		
		return false;
	}
}
