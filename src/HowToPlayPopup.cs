/*
 * Shows the how-to-play popup with a scrolling slider whose limits are recomputed whenever the
 * screen size changes. Closing works through the close button, the OK button or any message
 * addressed to Target.HowToPlay. Each of these returns to the previous scene state, despawns the
 * popup and pushes a Close message to the game scene.
 */
using UnityEngine;
using System.Collections.Generic;
using GameScenes;

public class HowToPlayPopup : SnapSidePopup
{
	public Button2D ButtonOk;
	public Slider Slider;
	/// <summary>
	/// Starts at zero, so the first UpdateLayout call initialises the slider.
	/// </summary>
	private Vector2 oldScreenSize;
	
	public override void Start()
	{
		base.Start();
		this.UpdateLayout();
		this.toShow = true;


		SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.HowToPlayScene);
	}
	
	private void UpdateLayout()
	{
		if (this.oldScreenSize.x != Screen.width || this.oldScreenSize.y != Screen.height)
		{
			this.oldScreenSize = new Vector2((float)Screen.width, (float)Screen.height);
			// The minimum depends on the screen height in content units, which is Screen.height
			// divided by the content group's world y-scale: 1920 px at scale 1 gives 1800 - 1920 -
			// 2600 = -2720.
			this.Slider.Init(
				30f /*box to use*/,
				(1800f - (Screen.height / contentGrp.transform.lossyScale.y) - 2600f)/*min*/,
				new Vector2(725f, 2600f)/*screenSize*/,
				new Vector2(0f, -1200f)/*lowerLeftCoord*/);
		}
	}
	
	public override void Update()
	{
		base.Update();
		// Layout is rechecked only on frames where Main.doUpdateLayout is set.
		if (Main.doUpdateLayout)
		{
			this.UpdateLayout();
		}

		this.CheckSceneStateMessage();
	}
	
	public override bool ProcessInput (bool pressed, bool hold, bool released, Ray ray)
	{
		if (this.buttonClose != null && this.buttonClose.ProcessInput(pressed, hold, released, ray))
		{
			closePopup();
			return true;
		}
		if (this.ButtonOk != null && this.ButtonOk.ProcessInput(pressed, hold, released, ray))
		{
			SceneStateManager.SwitchToPreviousScene();

			PopupInSceneManager.inst.DespawnPopup (this);
			
			MessageData message = new MessageData ()
			{
				To = (int)SceneManager.SceneID.GameScene,
				From = (int)SceneManager.SceneID.HowToPlayPopup,
				EventType = (int)SceneStateManager.SceneEvent.Close,
			};
			
			SceneManager.inst.PushMessageData (message);
			return true;
		}
		if (this.Slider != null && this.Slider.ProcessInput(pressed, hold, released, ray))
		{
			return true;
		}
		return false;
	}
	
	void closePopup()
	{
		SceneStateManager.SwitchToPreviousScene();

		PopupInSceneManager.inst.DespawnPopup(this);
			
		MessageData message = new MessageData ()
		{
			To = (int)SceneManager.SceneID.GameScene,
			From = (int)SceneManager.SceneID.HowToPlayPopup,
			EventType = (int)SceneStateManager.SceneEvent.Close,
		};
		
		SceneManager.inst.PushMessageData (message);
	}

	private void CheckSceneStateMessage ()
	{
		List<MessageData> messageList = SceneStateManager.GetMessageDataListFromDestination ((int)Target.HowToPlay);
		
		if (messageList != null && messageList.Count > 0)
		{
			Utils.LogWarning("HowToPlayPopup.CheckSceneStateMessage() MSG.Count: " + messageList.Count);
			
			// Every message, whatever its event type, calls closePopup, so several queued messages
			// call it several times.
			foreach (MessageData msg in messageList)
			{
				closePopup();
			}
			
			SceneStateManager.ClearMessageDataFromDestination((int)Target.HowToPlay);
		}
	}
}
