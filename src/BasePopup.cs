using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every popup spawned by PopupInSceneManager: Init gets the spawn parameter, only the top
/// popup gets ProcessInput, and the manager destroys the popup once IsFinishedDestroy is true.
/// Setting toShow shows every element in ToShowList after PopupInSceneManager.delayShowingButton
/// seconds. The default close plays destroyAnimName on node's legacy Animation.
/// </summary>
public class BasePopup : MonoBehaviour
{
	public bool toDestroy = false;

	protected bool toShow = false;
	protected Transform node;
	protected string destroyAnimName;
	protected List<Element> ToShowList = new List<Element>();
	protected Action<string> callback;

	private float showTime = 0f;

	public virtual void Init(string param)
	{
	}

	public void AddCallback(Action<string> callback)
	{
		this.callback = callback;
	}

	public virtual bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
		return false;
	}

	public virtual void Update()
	{
		if (!toShow) return;
		showTime += Time.deltaTime;
		if (showTime < PopupInSceneManager.delayShowingButton) return;
		toShow = false;
		showTime = 0f;
		foreach (Element element in ToShowList)
		{
			if (element != null) element.Initialize();
		}
	}

	public virtual void DespawnPopup()
	{
		toDestroy = true;
		Animation anim = CloseAnimation();
		if (anim != null) anim.Play(destroyAnimName);
	}

	/// <summary>
	/// Closes at once, without the close animation.
	/// </summary>
	public virtual void ForceDespawnPopup()
	{
		toDestroy = true;
		Animation anim = CloseAnimation();
		if (anim != null) anim.Stop();
	}

	public virtual bool IsFinishedDestroy()
	{
		if (!toDestroy) return false;
		Animation anim = CloseAnimation();
		return anim == null || !anim.isPlaying;
	}

	public virtual void DidBecomeActive()
	{
	}

	public virtual void DidBecomeDeactive()
	{
	}

	/// <summary>
	/// Sets every label from Localization; called again when the language changes.
	/// </summary>
	public virtual void SetAllText()
	{
	}

	private Animation CloseAnimation()
	{
		if (node == null || string.IsNullOrEmpty(destroyAnimName)) return null;
		return node.GetComponent<Animation>();
	}
}
