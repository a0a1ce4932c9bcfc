/*
 * Holds either the friend slots, filled through MoveMe, or a connect button. Start does nothing
 * while the user is in a weekend event. When a sequence event applies to "FriendPanel", Start
 * either marks the asset as displayed or waits for the heart bar sequence. In that case it runs
 * the base start right away only when the parent popup is BriefPopup. A connect press runs a
 * login, and its callback refreshes the friend slots, the heart values and the gold-changed
 * subscription.
 */
using UnityEngine;

public class FriendPanel : Element
{
	public Transform LoginPanel;
	public Button2D ButtonConnect;
	public MoveMe MoveMe;
	
	private int levelId;
	/// <summary>
	/// Set by Start when the sequence asset should still display. StartShowFacebookForSequence
	/// clears it.
	/// </summary>
	public bool IsWaitForHeartBarSequence = false; //To check on update phase, if we already activate the heart bar or not

    /// <summary>
    /// True only after Start has run base.Start; StartBase does not set it.
    /// </summary>
    public bool IsAlreadyStart { get; private set; }

    private bool isLogginIn = false;

    private bool blockInput = false;

    /// <summary>
    /// Must be set before Start runs, or the BriefPopup comparison there never matches.
    /// </summary>
    private string parentPopup = string.Empty;

    public string ParentPopup
    {
        get { return parentPopup; }
        set { parentPopup = value; }
    }

    public override void Start()
	{
        // This early return skips base.Start and the scale reset, and it leaves IsAlreadyStart
        // false.
        if (WeekendEventManager.GetInstance().IsUserInEvent)
            return;

        if (SequenceManager.IsAssetShouldPlayFromSequenceEvent(transform, "FriendPanel", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId()))
        {
            IsAlreadyStart = false;

            if (!SequenceManager.IsAssetShouldDisplay(transform, "FriendPanel", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId()))
            {
                //alredy animated, set display (same behaviour as false)
                SequenceManager.SetDisplayForAsset(transform, "FriendPanel", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId());
            }
            else
            {
                //Start Only if play from brief
                if(parentPopup == PopupType.BriefPopup)
                {
                    // With a parent other than BriefPopup, the base start is left to StartBase.
                    base.Start();
                    IsAlreadyStart = true;
                }
                IsWaitForHeartBarSequence = true;
            }
        }
        else
        {
            base.Start();
            IsAlreadyStart = true;
        }

        // Every path that gets past the weekend-event check resets the scale.
        this.transform.localScale = Vector3.one;
	}

    public void BlockInput()
    {
        blockInput = true;
    }

    /// <summary>
    /// Runs the base start for a panel whose Start deferred it, and resets the scale like Start
    /// does.
    /// </summary>
    public void StartBase()
    {
        base.Start();
        transform.localScale = Vector3.one;
    }

    public bool StartShowFacebookForSequence()
    {
        // Returns false unless Start left the panel waiting. It clears the flag, so only the first
        // call returns true.
        if (!IsWaitForHeartBarSequence)
            return false;

        if (SequenceManager.IsAssetShouldPlayFromSequenceEvent(transform, "FriendPanel", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId()))
        {
            SequenceManager.SetDisplayForAsset(transform, "FriendPanel", UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId());      
        }

        IsWaitForHeartBarSequence = false;
        return true;
    }
    
    
    private void Update()
    {
        
    }
    
    public virtual bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (blockInput)
            return false;

		// During a login both blockInput and isLogginIn are set, so no connect press starts
		// another login.
		if (ButtonConnect != null && ButtonConnect.ProcessInput(pressed, hold, released, ray) && !isLogginIn)
        {
            blockInput = true;
            isLogginIn = true;
            MoveMe.ShowHourGlass();
            LevelSelectGUI currentLevelSelectGui = LevelSelectGUI.GetInstance();
            if (currentLevelSelectGui != null) currentLevelSelectGui.UnsubscribeGoldChangedEvent();
            // The last unlocked node id is captured before the login. If it differs after a
            // successful login, IsJustPassLevel is set to false.
            int prevLastUnlockedNodeId = UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId();
            LoginHelper.GetInstance().Login(delegate(bool success)
            {
                isLogginIn = false;
                blockInput = false;
                if (success)
                {
                    // Fills the friend slots for the level last given to SetLevelId.
                    MoveMe.SetupFriendSlot(levelId);
                    StandardEventWrapper.GetInstance().LoginEvent();

                    //Update max prize packs
                    int newLastUnlockedNodeId = UserProgressHandler.GetInstance().Controller.GetLastUnlockedNodeId();
                    if(prevLastUnlockedNodeId != newLastUnlockedNodeId)
                    {
                        UserItemHandler.GetInstance().Controller.IsJustPassLevel = false;
                    }
                }
                else
                {
                    // On failure the hourglass is hidden here and an error popup is shown.
                    MoveMe.HideHourGlass();
                    PopupInSceneManager.inst.SpawnPopup(PopupType.ErrorPopup, string.Empty, null);
                }

                // Runs for both outcomes: it restores the gold subscription and refreshes the
                // heart maximum and heart bar.
                if (currentLevelSelectGui != null)
                {
                    currentLevelSelectGui.SubscribeGoldChangedEvent();
                    currentLevelSelectGui.UpdateMaxHeartNumber();
                    currentLevelSelectGui.UpdateSwitchHeartBar();
                }
            });               
			return true;
		}
		
		// The friend slots get input only while logged in; otherwise the panel consumes nothing.
		if (PPLSDK.IsLoggedIn && MoveMe != null && MoveMe.ProcessInput(pressed, hold, released, ray)) return true;
		return false;
	}
	
	public void SetLevelId(int levelId)
	{
		this.levelId = levelId;
		// Stores the level and fills the slots right away, so MoveMe must already be assigned.
		MoveMe.SetupFriendSlot(levelId);
	}
}
