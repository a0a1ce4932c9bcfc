/*
 * Shows a warning with a single OK button that passes "true" to the callback and despawns. Start
 * scales and centres the popup to the screen.
 */
using UnityEngine;

//	Use PopupInSceneManager.SpawnPopup(PopupType.AssetBundleWarningPopup, "");
//	for showing the popup
public class AssetBundleWarningPopup : SnapCenterPopup {
	public Button2D ButtonOk;

	public override void Start()
	{
		base.Start();

		UpdateLayoutSpecialCase();
	}

	public override void Init(string param)
	{
		base.Init(param);

		toShow = true;
	}

	//---------------------------
	// Process touch
	//---------------------------
	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
		if (ButtonOk != null && ButtonOk.ProcessInput(pressed, hold, released, ray) == true)
		{
			if (callback != null) callback("true");
			PopupInSceneManager.inst.DespawnPopup(this);

			return true;
		}

		return false;
	}

	//-------------------------------------
	// Update layout screen resolution
	//-------------------------------------
	void UpdateLayoutSpecialCase()
	{
		// The reference is 768 by 1240. Screens wider than 3:4 fit to height and the rest fit to
		// width; for example 1536x2048 is exactly 0.75, not above it, so appScale = 1536 / 768 /
		// APP_SCALE.
		float appScale = 1.0f;

		// With an empty current scene name, the scale and the screen-centre position in pixels are
		// set in world space. APP_SCALE is applied directly to the scale.
		if (string.IsNullOrEmpty(SceneManager.inst.currentSceneName))
		{
			if ((float)Screen.width / (float)Screen.height > 0.75f)
			{
				appScale = Screen.height / 1240.0f / Main.APP_SCALE;
			}
			else
			{
				appScale = Screen.width / 768.0f / Main.APP_SCALE;
			}

			transform.localScale = new Vector3(Main.APP_SCALE * appScale, Main.APP_SCALE * appScale, 1);
			transform.position = new Vector3(Screen.width/2f, Screen.height/2f, transform.position.z);
		}
		else
		{
			// Otherwise the local scale is appScale, and the local position is the screen centre
			// divided by APP_SCALE.
			if ((float)Screen.width / (float)Screen.height > 0.75f)
			{
				appScale = Screen.height / 1240.0f / Main.APP_SCALE;
			}
			else
			{
				appScale = Screen.width / 768.0f / Main.APP_SCALE;
			}

			transform.localScale = new Vector3(appScale, appScale, 1);
			transform.localPosition = new Vector3(Screen.width / (2*Main.APP_SCALE), Screen.height / (2*Main.APP_SCALE), transform.localPosition.z);
		}
	}
}
