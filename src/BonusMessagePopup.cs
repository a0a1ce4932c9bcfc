/*
 * Shows a bonus message that closes itself. Start sets the destroy animation and the Anim node,
 * plays the open sound, and starts a coroutine that plays the close sound and despawns after
 * ShowTime seconds.
 */
using System.Collections;
using UnityEngine;

public class BonusMessagePopup : BasePopup
{
	private tk2dTextMesh text1;
	public float ShowTime;

	public BonusMessagePopup()
	{
	}

	public void Start()
	{
		destroyAnimName = "BONUSscaleOut";
		node = transform.Find("Anim");
		
		// Start sets ShowTime to 5, replacing any value set in the Inspector.
		ShowTime = 5f;

		AudioManager.inst.PlaySound(AudioTypeDef.PopupBonusOpen);
		StartCoroutine(TerminateMeSelf());
	}

	public override void Init(string param)
	{
		AudioManager.inst.PlaySound(AudioTypeDef.PopupBonusOpen);
	}

	IEnumerator TerminateMeSelf()
	{
		yield return new WaitForSeconds(ShowTime);

		AudioManager.inst.PlaySound(AudioTypeDef.PopupBonusClose);
		PopupInSceneManager.inst.DespawnPopup(this);
	}

	public override void DespawnPopup()
	{
		// toDestroy is set before the base despawn logic runs.
		toDestroy = true;
	
		base.DespawnPopup();
		AudioManager.inst.PlaySound(AudioTypeDef.PopupBonusClose);
	}
}
