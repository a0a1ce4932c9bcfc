/*
 * Drives one booster slot on the booster panel: SetupSprite shows the booster art, its unlock
 * level and either the owned count or the gold cost, while three animators (top Anim, nested
 * ButtonAnimation, ButtonInfo icon) carry the lock, disabled, jiggle and info-icon states. Input
 * is split between the slot, which selects the booster in BoosterManager, and the ButtonTutorial
 * child, which opens a tutorial for in-game boosters or an information popup for start-game ones.
 * Most methods look the booster up in BoosterManager.inst by BoosterType, which is NoBooster until
 * set.
 */
using UnityEngine;
using GameScenes;
	
public class ButtonBooster : Button2D
{
	public Button2D ButtonTutorial;
	public TextCtrl UnlockLevelText;
	
	public static ButtonBooster inst;	// Instance of itself

	/// <summary>
	/// When true, ProcessInput returns false at once; HideBoosterIcon sets it, and
	/// DisplayBoosterIcon and ResetBoosterButtonDefaultValue clear it.
	/// </summary>
	private bool isButtonDisable = false;
	
	private Animator topAnimator;
	private Animator childAnimator;
	private Animator tutorialIconAnimator;
	
	// GFX References
	[SerializeField]
	private SwitchSprite boosterGfx;
	[SerializeField]
	private SwitchSprite priceGfx;
	[SerializeField]
	private TextCtrl textPrice;

	public ButtonBooster()
	{
		BoosterType = BoosterTypeDef.NoBooster;
	}
	
	public BoosterTypeDef BoosterType { get; set; }
	public BoosterState CurrentState { get; set; }
	
	/// <summary>
	/// Set by PlayInitialAnimation; if that ran before Start, Start sets up the sprite and replays
	/// it with SkipInit false once the animators are found, then clears the flag.
	/// </summary>
	bool isAlreadyPlayInitialAnimation = false;
	
	public override void Start ()
	{
		base.Start ();
		Init();

		// These lookups expect the child paths Anim/ButtonAnimation/Anim and Anim/ButtonInfo/Anim;
		// a missing child makes the chained call throw here.
		topAnimator = transform.Find("Anim").GetComponent<Animator>();
		childAnimator = transform.Find("Anim").Find("ButtonAnimation").Find("Anim").GetComponent<Animator>();
		tutorialIconAnimator = transform.Find("Anim").Find("ButtonInfo").Find("Anim").GetComponent<Animator>();

		if (isAlreadyPlayInitialAnimation)
		{
			SetupSprite ();
			PlayInitialAnimation(false);
			isAlreadyPlayInitialAnimation = false;
		}
	}
	
	public void SetupSprite()
	{
		string st = "Booster_" + BoosterType.ToString();
		if(BoosterType != BoosterTypeDef.NoBooster && boosterGfx != null)
		{
			boosterGfx.ChangeSprite(st);
			
			Booster currentB = BoosterManager.inst.GetBooster (BoosterType);
			if(currentB!= null)
			{
				// AvailableAfterLevel is shown plus one, so a booster available after level 5
				// shows 6.
				int unlockLevel = currentB.AvailableAfterLevel + 1;
				UnlockLevelText.Text = unlockLevel.ToString ();
				
				int numBooster = BoosterManager.inst.GetNumberBooster (BoosterType);
				
				// Owned boosters show the bag and a count such as x3; with none left the slot
				// shows the gold icon and the booster's Cost.
				if(numBooster > 0)
				{
					priceGfx.ChangeSprite("BoosterBag");
					textPrice.Text = "x" + numBooster.ToString();
				}
				else
				{
					priceGfx.ChangeSprite("gui_sheet_gold_15");
					textPrice.Text = currentB.Cost.ToString ();
				}
			}
		}
	}
	
	/// <summary>
	///  Play the initial animatorState from 'Normal' to 'Idle'
	/// </summary>
	/// <param name='skipInit'>
	/// Skip to 'Idle' State if true
	/// </param>
	public void PlayInitialAnimation(bool skipInit)
	{	
		if(topAnimator != null)
		{
			topAnimator.SetBool("SkipInit", skipInit);
			topAnimator.SetBool ("Initialized", true);
			//make sure locked image turn off when game start
			if(BoosterManager.inst.GetBooster(BoosterType) != null && BoosterManager.inst.GetBooster(BoosterType).UnlockBooster == true)
			{
				ShowLockAnimation(false);
				ButtonTutorial.gameObject.SetActive(true);
			}
			else
			{
				ShowLockAnimation(true);
				ButtonTutorial.gameObject.SetActive(false);	// Just to ensure it
			}
			
			// Start-game boosters set the info icon playing; for other types this call is skipped
			// and the icon keeps its current state.
			bool isStartGameType = (BoosterManager.inst.GetBooster (BoosterType).UsageType == BoosterUsageTypeDef.StartGame);
			if(isStartGameType)
			{
				displayInfoIcon(true, isStartGameType);
			}
		}
		// Set even when topAnimator is still null, so Start can replay the animation once the
		// animators exist.
		isAlreadyPlayInitialAnimation = true;
	}
	
	public void ShowLockAnimation(bool lockStatus)
	{
		if(topAnimator != null)
		{
			topAnimator.SetBool("isLocked",lockStatus);
		}	
	}
	
	/// <summary>
	/// Fills any animator Start hasn't found yet, so the display methods work when called before
	/// Start.
	/// </summary>
	private void checkAndAssignAnimatorValues()
	{
		if(topAnimator == null)
		{
			topAnimator = transform.Find("Anim").GetComponent<Animator>();
		}
		if(childAnimator == null)
		{
			childAnimator = transform.Find("Anim").Find("ButtonAnimation").Find("Anim").GetComponent<Animator>();
		}
		if(tutorialIconAnimator == null)
		{
			tutorialIconAnimator = transform.Find("Anim").Find("ButtonInfo").Find("Anim").GetComponent<Animator>();
		}
	}
	
	/// <summary>
	/// State Machine Animator Editor
	/// 1. Control the 'Expanded' State by switching boolean 'isDisabled'
	/// 2. Control The Jiggling Animation by Boolean 'Play'
	/// </summary>
	public void DisplayAnimationfromBoosterState()
	{
		bool isStartGameType = (BoosterManager.inst.GetBooster (BoosterType).UsageType == BoosterUsageTypeDef.StartGame);
		
		checkAndAssignAnimatorValues();
		
		Booster BoosterTag =  BoosterManager.inst.GetBooster (BoosterType);
		bool isStartGameTag = (BoosterTag.UsageType == BoosterUsageTypeDef.StartGame);

		// if start type enable tutorial
		if(isStartGameTag)
		{
			ButtonTutorial.EnableButton(true);
		}
		
		// Disable and Enable set isDisabled and stop the jiggle, while Selected starts the jiggle
		// and leaves isDisabled as it was. Only non-start-game boosters have ButtonTutorial
		// toggled per state, since start-game ones were enabled just above.
		switch(CurrentState)
		{
		case BoosterState.Disable: 
			topAnimator.SetBool("isDisabled",true);
			childAnimator.SetBool("Play",false);
			displayInfoIcon(false, isStartGameType);
			
			if(!isStartGameTag)
			{
				ButtonTutorial.EnableButton(false);
			}
			break;
		case BoosterState.Enable: 
			topAnimator.SetBool("isDisabled",false);
			childAnimator.SetBool("Play",false);
			displayInfoIcon(false, isStartGameType);
			
			if(!isStartGameTag)
			{
				ButtonTutorial.EnableButton(false);
			}
			break;
		case BoosterState.Selected: 
			childAnimator.SetBool("Play",true);
			displayInfoIcon(true, isStartGameType);
			
			if(!isStartGameTag)
			{
				ButtonTutorial.EnableButton(true);
			}
			break;
		}
	}
	
	public void ResetBoosterButtonDefaultValue()
	{
		isButtonDisable = false;
	}
	
	public void HideBoosterIcon()
	{
		bool isStartGameType = (BoosterManager.inst.GetBooster (BoosterType).UsageType == BoosterUsageTypeDef.StartGame);

		Booster BoosterTag =  BoosterManager.inst.GetBooster (BoosterType);
		bool isStartGameTag = (BoosterTag.UsageType == BoosterUsageTypeDef.StartGame);
				
		checkAndAssignAnimatorValues();
		topAnimator.SetBool("isDisabled",true);
		childAnimator.SetBool("Play",false);
		displayInfoIcon(false, isStartGameType);
		
		if(!isStartGameTag)
		{
			ButtonTutorial.EnableButton(false);
		}
		
		// Blocks all further input on this slot until DisplayBoosterIcon or
		// ResetBoosterButtonDefaultValue runs.
		isButtonDisable = true;
	}
	
	public void DisplayBoosterIcon()
	{
		checkAndAssignAnimatorValues();
		topAnimator.SetBool("isDisabled",false);
		childAnimator.SetBool("Play",true);
		isButtonDisable = false;
	}
	
	private void displayInfoIcon(bool newState, bool isStartGameType)
	{
		// Only a non-start-game booster whose info icon is active follows newState; a start-game
		// booster or an inactive icon is set playing instead.
		if(!isStartGameType && tutorialIconAnimator.gameObject.activeInHierarchy)
		{
			tutorialIconAnimator.SetBool("Play",newState);
		}
		else // force it start with New Game
		{
			tutorialIconAnimator.SetBool("Play",true);
		}
	}
	
	public override bool ProcessInput (bool pressed, bool hold, bool released, Ray ray)
	{
		if(isButtonDisable)
			return false;
		
		Vector3 origin = (Vector2)ray.origin;
		bool overlap = GetComponent<Collider2D>().OverlapPoint ((Vector2)origin);
		
		Booster currB = BoosterManager.inst.GetBooster (BoosterType);
		
		// A release over the tutorial child doesn't select the booster, so one tap over both
		// colliders acts only through the tutorial button.
		bool isTutorialChecker = ButtonTutorial.GetComponent<Collider2D>().OverlapPoint((Vector2)origin);
		
		if(overlap) 
		{
			if(released && !isTutorialChecker)
			{		
				Debug.Log ("ButtonBooster Press: " + BoosterType.ToString ());
				if(currB.UsageType == BoosterUsageTypeDef.InGame)
				{
					AnalyticsHelper.getInstance().WeeklyBoosterSelect(BoosterType.ToString(), false);

					BoosterManager.inst.SetSelectedInGameBooster(BoosterType);
				}
				else if(currB.UsageType == BoosterUsageTypeDef.StartGame)
				{
					BoosterManager.inst.SetSelectedStartGameBooster(BoosterType);
				}
			}
		}
		
		
		// The tutorial child handles its own click; a tutorial starts only while an in-game
		// booster is active, yet the click is consumed either way.
		if(ButtonTutorial != null && ButtonTutorial.ProcessInput(pressed, hold, released, ray)) 
		{
			if(currB == null) 
			{
				return false;
			}
			else if(currB.UsageType == BoosterUsageTypeDef.InGame && BoosterManager.inst.CurrentActiveIngameBooster != null)
			{
				TutorialManager.inst.StartTutorial(BoosterType.ToString(), GameSceneManager.CurrentBoardManager.GetCurrentBoardData(), null);
			}
			else if( currB.UsageType == BoosterUsageTypeDef.StartGame)
			{
				// call information window
				PopupInSceneManager.inst.SpawnPopup(PopupType.BoosterInformationPopUp, BoosterType.ToString(), null);
			}
			return true;
		}
		
		// Otherwise the slot reports a click only when Button2D's press-then-release tracking
		// returns 1.
		return ProcessInputInt(pressed, hold, released, ray) == 1;
	}
	
	// mainly used to be sent from boosterPanelManager
	public bool ProcessInputTutorialButton(bool pressed, bool hold, bool released, Ray ray)
	{
		// Same tutorial handling as ProcessInput, but nothing happens unless the ray origin is
		// over the tutorial child, and the slot itself never selects the booster here.
		Vector3 origin = (Vector2)ray.origin;
		Booster currB = BoosterManager.inst.GetBooster (BoosterType);
		bool isTutorialChecker = ButtonTutorial.GetComponent<Collider2D>().OverlapPoint((Vector2)origin);
		if(isTutorialChecker)
		{
			if(ButtonTutorial != null && ButtonTutorial.ProcessInput(pressed, hold, released, ray)) 
			{
				if(currB == null) 
				{
					return false;
				}
				else if(currB.UsageType == BoosterUsageTypeDef.InGame && BoosterManager.inst.CurrentActiveIngameBooster != null)
				{
					TutorialManager.inst.StartTutorial(BoosterType.ToString(), GameSceneManager.CurrentBoardManager.GetCurrentBoardData(), null);
				}
				else if( currB.UsageType == BoosterUsageTypeDef.StartGame)
				{
					// call information window
					PopupInSceneManager.inst.SpawnPopup(PopupType.BoosterInformationPopUp, BoosterType.ToString(), null);
				}
				return true;
			}
			return ProcessInputInt(pressed, hold, released, ray) == 1;
		}
		else
		{
			return false;
		}
	}
}
