/*
 * Scales and positions a background so that its ContentSize, stretched by ModifierVector, either
 * covers the whole screen or, with ShrinkBg, fits inside it, and then shifts it within the
 * overflow by Anchor. UpdateLayout runs three steps in order because each needs the previous
 * result: first the ratios, then the local scale, then the position taken from the resulting
 * lossyScale. It runs at Start and in any frame where Main.doUpdateLayout or ForceUpdate is set,
 * in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ExpandBG : MonoBehaviour
{
	[SerializeField]
	private bool ForceUpdate;

	[SerializeField]
	private Vector2 ContentSize;

	[SerializeField]
	private Vector2 ModifierVector;

	[SerializeField]
	private Vector2 Anchor;

	[SerializeField]
	private bool ShrinkBg;

	private Vector2 actualSize;

	private float contentRatio;

	private float actualRatio;

	public ExpandBG()
	{
		this.ContentSize = Vector2.one;
		this.ModifierVector = Vector2.one;
		this.Anchor = new Vector2(0.5f, 0.5f);
	}

	private void Update()
	{
		if (Main.doUpdateLayout || this.ForceUpdate)
		{
			this.UpdateLayout();
		}
	}

	private void Start()
	{
		this.UpdateLayout();
	}

	public void UpdateLayout()
	{
		this.InternalCalculation();
		this.StretchToScreen();
		this.DisplayToScreen();
	}

	private void InternalCalculation()
	{
		this.contentRatio = this.ContentSize.x / this.ContentSize.y;
		this.actualSize = Vector3.Scale(this.ContentSize, this.ModifierVector);
		this.actualRatio = this.contentRatio * (this.ModifierVector.x / this.ModifierVector.y);
	}

	private void StretchToScreen()
	{
		Vector3 inverseParentScale = Vector3.one;
		if (base.transform.parent != null)
		{
			// Dividing by the parent's lossy scale makes the final world scale equal the fit scale
			// whatever the parent scaling; z stays at 1.
			inverseParentScale = new Vector3(1f / base.transform.parent.lossyScale.x, 1f / base.transform.parent.lossyScale.y, 1f);
		}
		float fitScale;
		if (!this.ShrinkBg)
		{
			// In cover mode, a screen narrower than the content matches height and lets width
			// overflow; for example, 1024x768 content on a 640x960 screen gives 960/768 = 1.25, so
			// the content is 1280 wide.
			if ((float)Screen.width / (float)Screen.height < this.actualRatio)
			{
				fitScale = (float)Screen.height / this.actualSize.y;
			}
			else
			{
				fitScale = (float)Screen.width / this.actualSize.x;
			}
		}
		else if ((float)Screen.width / (float)Screen.height > this.actualRatio)
		{
			fitScale = (float)Screen.height / this.actualSize.y;
		}
		else
		{
			fitScale = (float)Screen.width / this.actualSize.x;
		}
		Vector3 fitScaleVector = new Vector3(fitScale, fitScale, 1f);
		Vector3 localScale = default(Vector3);
		localScale.x = inverseParentScale.x * fitScaleVector.x * this.ModifierVector.x;
		localScale.y = inverseParentScale.y * fitScaleVector.y * this.ModifierVector.y;
		localScale.z = 1f;
		base.transform.localScale = localScale;
	}

	private void DisplayToScreen()
	{
		Vector2 screenCentre = new Vector3((float)Screen.width / 2f, (float)Screen.height / 2f);
		Vector2 scaledContentSize = new Vector2(ContentSize.x * base.transform.lossyScale.x, ContentSize.y * base.transform.lossyScale.y);
		// Screen pixel values are written directly as world coordinates. Anchor 0.5 keeps the
		// centre, 0 shifts it by +overflow/2 and 1 by -overflow/2; with 640 of overflow on x,
		// Anchor 0 moves x from 320 to 640.
		Vector2 overflow = new Vector2(scaledContentSize.x - (float)Screen.width, scaledContentSize.y - (float)Screen.height);
		Vector2 anchorOffset = default(Vector2);
		anchorOffset.x = Mathf.Lerp(overflow.x * 0.5f, (0f - overflow.x) * 0.5f, Anchor.x);
		anchorOffset.y = Mathf.Lerp(overflow.y * 0.5f, (0f - overflow.y) * 0.5f, Anchor.y);
		Vector2 position = screenCentre + anchorOffset;
		base.transform.position = new Vector3(position.x, position.y, base.transform.position.z);
	}
}
