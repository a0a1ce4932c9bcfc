/*
 * Shows an asset-bundle error message with Retry and Quit buttons. The choice is passed to the
 * callback as "retry" or "quit" before the popup despawns.
 */
using UnityEngine;

//	Use PopupInSceneManager.SpawnPopup(PopupType.AssetBundleErrorPopup, "");
//	for showing the popup
public class AssetBundleErrorPopup : SnapCenterPopup {
	public Button2D ButtonRetry;
	public Button2D ButtonQuit;

	public TextCtrl errorMessageText;

	public override void Start()
	{
		base.Start();
	}

	public override void Init(string param)
	{
		base.Init(param);

		// Commas in param become line breaks, so "Download failed,Check network" shows on two
		// lines.
		errorMessageText.Text = param.Replace(",", "\n");
		toShow = true;
	}

	//---------------------------
	// Process touch
	//---------------------------
	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
		if (ButtonRetry != null && ButtonRetry.ProcessInput(pressed, hold, released, ray) == true)
		{
			// A null callback is allowed; the popup then only despawns.
			if (callback != null) callback("retry");
			PopupInSceneManager.inst.DespawnPopup(this);

			return true;
		}

		if (ButtonQuit != null && ButtonQuit.ProcessInput(pressed, hold, released, ray) == true)
		{
			if (callback != null) callback("quit");
			PopupInSceneManager.inst.DespawnPopup(this);

			return true;
		}

		return false;
	}
}
