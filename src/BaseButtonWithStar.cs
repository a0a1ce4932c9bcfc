/*
 * Level button that takes its level id from its GameObject name and shows 0 to 3 stars from stored
 * level progress. SetStar shows them at once, and ShowingStar animates them one after another.
 * Subclasses react to disabling and to node updates through the two empty virtual hooks.
 */
using System.Collections;
using UnityEngine;
using System;

public class BaseButtonWithStar : Button2D
{
	//just for our data
	public int NodeId{ get; private set;}
	[SerializeField] private GameObject star1;
	[SerializeField] private GameObject star2;
	[SerializeField] private GameObject star3;
	
	
	//set true to disable all interaction
	public bool disabled{
		get{ 
			return _disabled;
		}
		set{ 
			_disabled = value;
			setButtonDisable(value);
		}
	}
	
	public override void Start ()
	{
		// Removes every "Level" from the name and parses the rest, so "Level12" gives 12; a name
		// with any other text makes Convert.ToInt32 throw.
		NodeId = Convert.ToInt32( this.name.Replace("Level","") );
		base.Start();
	}
	
	/// <summary>
	/// Sets the click state directly and bypasses the disabled property, so _disabled and
	/// setButtonDisable are not touched.
	/// </summary>
	public void SetSpecialDisabled()
	{
		state = CLICK_STATE.DISABLED;
	}
	
	/// <summary>
	/// Counts above 3 are clamped. Counts of 1 to 3 only switch stars on, never off, while 0 or a
	/// negative count hides all three.
	/// </summary>
	private void SetStarSprite(int star)
	{	
		if (star > 3)
			star = 3;
		switch (star) {
			case 1:
				star1.SetActive(true);
				break;
			case 2:
				star1.SetActive(true);
				star2.SetActive(true);
				break;
			case 3:
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				break;
			default:
				star1.SetActive(false);
				star2.SetActive(false);
				star3.SetActive(false);
				break;
		}
	}
	
	/// <summary>
	/// After half a second, plays the Animation on each star's parent 0.25 s apart, so 3 stars
	/// start at 0.5, 0.75 and 1.0 s. A count of 0 or less plays nothing.
	/// </summary>
	private IEnumerator ShowingStarSprite(int star)
	{
		if (star > 3) star = 3;
		
		
		yield return new WaitForSeconds(0.5f);
		
		
		switch (star) {
		case 1:
				
				star1.transform.parent.GetComponent<Animation>().Play();
				break;
			case 2:
				star1.transform.parent.GetComponent<Animation>().Play();
				yield return new WaitForSeconds(0.25f);
				star2.transform.parent.GetComponent<Animation>().Play();
				break;
			case 3:
				star1.transform.parent.GetComponent<Animation>().Play();
				yield return new WaitForSeconds(0.25f);
				star2.transform.parent.GetComponent<Animation>().Play();
				yield return new WaitForSeconds(0.25f);
				star3.transform.parent.GetComponent<Animation>().Play();
				break;
		}
	}
	
	public void SetStar(bool updateNode = false)
	{
		int star = 0;
		
		
		star = UserProgressHandler.GetInstance().Controller.GetLevelStar(NodeId);
		
		Transform levelText = transform.Find("Anim/Sprite/Text");
		if(levelText ){
			// Gate levels show no number.
			levelText.GetComponent<TextCtrl>().Text = (UserProgress.IsGateLevel(NodeId))?string.Empty:NodeId.ToString();
		}
		SetStarSprite(star);
		if(updateNode)
		{
			updateNodeSprite(NodeId);
		}
	}
	
	public void ShowingStar()
	{
		// Hides all stars first so the staggered animations start from an empty row.
		SetStarSprite(0);
		int star = 0;
		star = UserProgressHandler.GetInstance().Controller.GetLevelStar(NodeId);
		
		Transform levelText = transform.Find("Anim/Sprite/Text");
		if(levelText ){
			levelText.GetComponent<TextCtrl>().Text = (UserProgress.IsGateLevel(NodeId))?string.Empty:NodeId.ToString();
		}

		// Show Star sprite after 0.5 seconds
		StartCoroutine(ShowingStarSprite(star));
	}
	
	protected virtual void updateNodeSprite(int id){}
	protected virtual void setButtonDisable(bool isDisabled){}
}
