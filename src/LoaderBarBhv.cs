/*
 * Shows load progress as text, with "<percent>" in textFormat replaced by the floored percentage,
 * and as a bar that grows first by its x scale and then by its width.
 */
using System;
using UnityEngine;

public class LoaderBarBhv : MonoBehaviour
{
	[SerializeField]
	private Sprite9Slice progressBar;

	[SerializeField]
	private TextCtrl progressText;

	[SerializeField]
	private string textFormat;

	[SerializeField]
	private float maxBarValue = 100f;

	[SerializeField]
	private float percentAtMinValue = 8.5f;

	[SerializeField]
	private float minPercentToDisplay = 2f;

	public void StartLoaderProgress()
	{
		this.progressBar.Width = 0f;
		this.progressBar.Commit();
	}

	public void SetLoaderProgress(float perc)
	{
		this.progressText.Text = this.textFormat.Replace("<percent>", Mathf.FloorToInt(perc).ToString());
		if (perc < this.minPercentToDisplay)
		{
			this.progressBar.transform.localScale = new Vector3(0f, 1f, 1f);
			this.progressBar.Width = 0f;
			this.progressBar.Commit();
		}
		else
		{
			// Lerp clamps, so the x scale rises from 0 at 0% to 1 at percentAtMinValue; above that
			// the width grows linearly, so with the default values 54.25% gives 100 × 45.75 / 91.5
			// = 50.
			float num = Mathf.Lerp(0f, 1f, perc / this.percentAtMinValue);
			this.progressBar.transform.localScale = new Vector3(num, 1f, 1f);
			if (perc > this.percentAtMinValue)
			{
				this.progressBar.Width = this.maxBarValue * (perc - this.percentAtMinValue) / (100f - this.percentAtMinValue);
			}
			else
			{
				this.progressBar.Width = 0f;
			}
			this.progressBar.Commit();
		}
	}
}
