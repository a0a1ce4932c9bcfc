/*
 * Holds the default English text for each user-facing string as a public field, so the set of
 * field names is the set of text keys. GetTextByName finds a field by its exact, case-sensitive
 * name through reflection and returns its value as a string. When no public field has that name,
 * it returns an empty string. Because lookup is by name, renaming a field changes its key, and
 * text kept in a property or a non-public field cannot be found. Values containing {0} are
 * templates whose placeholder the caller fills in.
 */
using System;
using UnityEngine;

public class LocalizationResources
{
    /// <summary>
    /// Empty by default, so GetTextByName("FontName") returns the same empty string as an unknown
    /// name, and callers cannot tell the two cases apart.
    /// </summary>
    public string FontName					    = string.Empty;
    /// <summary>
    /// Each Info*Briefing goal here has a matching Fail* line in the battle bar group, for example
    /// InfoSandBriefing and FailSand.
    /// </summary>
    public string InfoSandBriefing             = "Clear all the sand!";
    public string InfoBringDownBriefing        = "Bring down all the Buckets!";
    public string InfoMoveScoreBriefing        = "Reach {0} score!";
    /// <summary>
    /// Same template as InfoMoveScoreBriefing: with 5000 filled into {0}, both read "Reach 5000
    /// score!".
    /// </summary>
    public string InfoTimeScoreBriefing        = "Reach {0} score!";
    public string InfoOrderBriefing            = "Fill up the order items!";
    public string InfoBoss                     = "This is a Boss Level";
    public string InfoBossDetail               = "Feed Boss with the ordered items to complete this level";
    public string InfoBossBriefing             = "Feed Boss with the ordered items!";

    /// <summary>
    /// The win and lose debriefing texts are separate keys with no placeholder.
    /// </summary>
    public string DebriefingWin               = "Level completed, well done!";
    public string DebriefingLose              = "Level failed, you didn't reach the goal";

    /// <summary>
    /// GetTextByName("Level") returns "Level", so for this field and several others the key and its
    /// default text are the same.
    /// </summary>
    public string Level                       = "Level";
    public string Continue                    = "Continue";
    public string Loading                     = "Loading";
    public string Download                    = "Download";
    public string OptionTitle                 = "Options";
    public string OptionTitleOnWelcomeScreen  = "Settings";
    public string OptionTitleOnMGS            = "Pause";
    public string OptionQuitOnLevelSelect     = "Leave Map";
    public string OptionQuitOnMGS             = "End Level";

    //Fail Screen
    public string FailQuit                    = "You pressed the Quit button";
    public string FailShuffle                 = "No more combination possible!";

    /// <summary>
    /// YouFailed and the Fail* lines around it have no placeholder, so the lookup returns them
    /// exactly as stored.
    /// </summary>
    public string YouFailed                    = "You Failed";

    //Battlebar
    public string FailSand                    = "You did not cleared all the sand!";
    public string FailBringDown                = "You did not bring down all the Buckets!";
    public string FailMoveScore                = "You did not reach the target score!";
    public string FailTimeScore                = "You did not reach the target score in time!";
    public string FailOrder                    = "You did not complete the Order!";

    /// <summary>
    /// These Ask* lines mirror the Send* lines below by subject: moves, hearts and map pieces.
    /// </summary>
    public string AskMoreMove                  = "Ask More Move!"; 
    public string AskHeart                     = "Ask You To Send A Heart!";
    public string AskMapPiece                  = "Needs Companions to Adventure Forth!"; 

    /// <summary>
    /// {0} follows "Level", so filling in 12 gives "Sends Extra Move For Level 12".
    /// </summary>
    public string SendMoreMove                 = "Sends Extra Move For Level {0}";
    public string SendHeart                    = "Gave You A Heart!";
    public string SendMapPiece                 = "Gave You A Map For {0}";

    /// <summary>
    /// Both request titles share the same default text but remain separate keys.
    /// </summary>
    public string AskTicketRequestTitle        = "These friends can help you out!";
    public string AskPassportRequestTitle      = "These friends can help you out!";

    public string SendTicketRequestTitle       = "Gave a heart to your friend!";
    public string SendPassportRequestTitle     = "Here is your passport!";

    /// <summary>
    /// Chapter names are keyed by number, so GetTextByName("Chapter10003") returns "Dragon Hoard",
    /// and a number with no field returns an empty string.
    /// </summary>
    public string Chapter10001                 = "Banana Templa";
    public string Chapter10002                 = "Angkor Wat";
    public string Chapter10003                 = "Dragon Hoard";
    public string Chapter10004                 = "Totem Cube Dig";
    public string Chapter10005                 = "Shroom Glade";
    public string Chapter10006                 = "Hoplites Rally";
    public string Chapter10007                 = "Grotan Grove";
    public string Chapter10008                 = "Driftwood Deluge";

    public string Languages                    = "Languages";
    public string News                         = "NEWS";

    public string FailBombDetail               = "You let a Time Bomb Explode!";

    public string IntroScore                   = "Reach Score";
    public string IntroMud                     = "Clear all";
    public string IntroOrder                   = "Collect all";
    public string IntroBoss                    = "Feed Boss with";
    public string IntroDrop                    = "Collect the following items";


    public string FirstFacebookTitle2          = "Connect to Facebook!";
    /// <summary>
    /// \n splits the body into three lines, each starting with "* ".
    /// </summary>
    public string FirstFacebookBody2           = "* Play with friends\n* Get free gifts from friends\n* Compete for Highscore";

    public string YourGold                     = "Your Gold";

    public string GetMorePercent               = "get {0} more"; //{0}=Percent

    //Get movement and continue level 
    public string OutOfMoves = "Out of moves!";
    /// <summary>
    /// A \n inside a value puts a line break into the returned text, so this default is two lines,
    /// "Continue" and "Playing?".
    /// </summary>
    public string ContinuePlaying = "Continue\nPlaying?";
    public string AddMovesForGold = "Add +{0} Moves for"; //{0}=Gold Value
    //Get Heart to continue level
    public string RefillHeartsToKeepPlaying = "Refill all hearts to\nkeep playing!";
    public string RefillForGold = "Refill for";
    public string PlusOneHeartIn = "+1 heart in";
    /// <summary>
    /// OutOfHearts and FillUpHearts are stored in upper case; the case is part of the text and is
    /// not applied by the lookup.
    /// </summary>
    public string OutOfHearts = "OUT OF HEARTS!";
    public string FillUpHearts = "FILL UP HEARTS!";

    //Connect to Facebook
    public string FacebookLogoutConfirm = "Do you really want to\nlog out of Facebook?";
    public string FacebookLogoutWarning = "All progress will be only saved\nlocally and might be lost.";

    //Buy chapter
    public string UnlockForGold = "Unlock for";
    public string SearchForHelp = "SEARCH FOR HELP";
    public string AskFriendsForChapterUnlock = "Ask as many friends as you can or get \ninstant access by using Gold Bars!";
    public string GetHelpFromYourFriendsTo = "Get help from your friends to";
    public string ProgressToTheNextChapter = "progress to the next chapter.";
    public string UnlockTheNewChapter = "UNLOCK THE NEW CHAPTER";

    public string ComingSoon = "Coming Soon!";
    public string ConnectToGetAllUpdates = "Connect with us and\nget all the latest updates";

    public string Invite = "Invite";
    public string Friend = "Friend";

    public string Welcome = "Welcome";
    public string CollectAndHelpAll = "Select & Help all";

    //Mail
    public string MessageCenterNoMessage = "You have no messages.";

    //How To Play Tutorial
    public string HowToPlay = "HowToPlay";
    /// <summary>
    /// Each HowToPlay default equals its own field name, so GetTextByName returns the key itself
    /// until the public field is given other text.
    /// </summary>
    public string HowToPlay1 = "HowToPlay1";
    public string HowToPlay2 = "HowToPlay2";
    public string HowToPlay3 = "HowToPlay3";
    public string HowToPlay4 = "HowToPlay4";
    public string HowToPlay5 = "HowToPlay5";

    //Booster
    public string StartBoosterSurroundDesc = "StartBooster_Desc";
    public string StartBoosterLineDesc = "StartBooster_Desc";
    public string StartBoosterColorDesc = "StartBooster_Desc";
    public string StartBoosterSurroundTitle = "StartBooster_Desc";
    public string StartBoosterLineTitle = "StartBooster_Desc";
    public string StartBoosterColorTitle = "StartBooster_Desc";
    public string GetPermenantBooster = "Get {0}"; //{0}=PermenantBooster Name
    public string PermanantBoosterPlusMaxHeartTitle = "Heart Bucket";
    public string PermanantBoosterGoldIdolTitle = "Golden Idol";
    public string PermanantBoosterDiamondIdolTitle = "Diamond Idol";
    public string PermanantBoosterFastHeartCooldownTitle = "Heart Cooldown";
    /// <summary>
    /// The numbers in these descriptions are literal text and are not computed from any value here.
    /// </summary>
    public string PermanantBoosterPlusMaxHeartDesc = "Gives you 3 extra Heart slot! This will be with you forever!";
    public string PermanantBoosterGoldIdolDesc = "Add an extra second when you're dragging the cube around!";
    public string PermanantBoosterDiamondIdolDesc = "Add another extra second when you're dragging the cube around";
    public string PermanantBoosterFastHeartCooldownDesc = "Your heart refill much faster! Cut down wait time by 50%!";

    public string NotificationMessageForLottoResult = "You have finished the search in Bounty Blast!";
    public string NotificationActionForLottoResult = "Play";
    /// <summary>
    /// Notification texts are plain strings with no placeholder, and the numbers in their field
    /// names are not read by any code in this class.
    /// </summary>
    public string NotificationHeartFull = "Your heart bar is full! Back to the Jungle!";
    public string Notification2 = "The Jungle Adventure awaits!";
    public string Notification24 = "You're doing great! Keep it up!";
    public string Notification48 = "Jewels await you! Time to check in!";
    public string Notification72 = "The Jungle's in danger! Come save the day!";
    public string Notification168 = "The Jungle Guardians need you! Play Bounty Blast!";

    public string Thankyou = "Thankyou";
    public string BetaGreetingMessage = "Thanks for joining\nBounty Blast Beta.\nFor discussion and suggestion\nplease join the community!";
    public string StartBoosterActivateButton = "Activate";
    /// <summary>
    /// BetaThankyouMessage, AdText, SupportYourFriends and ComingSoonMessage also default to their
    /// own names.
    /// </summary>
    public string BetaThankyouMessage = "BetaThankyouMessage";
    public string AdText = "AdText";
    public string Follow = "Follow";
    public string ReengageMoreMove = "Has been stuck for \n{0} days! Send help with extra moves!"; //{0}=InstalledDays
    /// <summary>
    /// ReengageInvite and ReengageHeart carry no placeholder, unlike ReengageMoreMove above.
    /// </summary>
    public string ReengageInvite = "Invite your friend to play with a nice Heart!";
    public string ReengageHeart = "Send help by sending a Heart!";
    public string SupportYourFriends = "SupportYourFriends";
    public string ComingSoonMessage = "ComingSoonMessage";

    //Shop Tutorial
    public string ShopIntroAdventureText1 = "More Special Boosters\nare available here,\nin the Jungle Store!";
    public string ShopIntroAdventureText2 = "These Special Boosters\npermanently stay with you\nfor the entire adventure!";
    public string ShopIntroAdventureText3 = "Tap on the '?' to see\nwhat each Special Booster\n can do for you!";
    public string ShopIntroFailText = "If you need extra help,\nremember you can\ngrab Special Boosters\nin the Jungle Store!";

    //Newbie2Text
    public string Newbie2Text1      = "Newbie2Text1"; 
    /// <summary>
    /// Newbie2Text1, this field and every Newbie*Text field after it default to their own names, so
    /// a lookup returns the key unchanged.
    /// </summary>
    public string Newbie2Text2      = "Newbie2Text2";
    public string Newbie2Text3      = "Newbie2Text3";
    public string Newbie2Text4      = "Newbie2Text4";
    public string Newbie2Text5      = "Newbie2Text5";
    
    //Newbie1
    public string Newbie1Text1      = "Newbie1Text1"; 
    public string Newbie1Text2      = "Newbie1Text2";
    
    //Newbie3
    public string Newbie3Text1      = "Newbie3Text1"; 
    public string Newbie3Text2      = "Newbie3Text2"; 

    //Newbie5
    public string Newbie5Text1      = "Newbie5Text1";

    //Newbie4
    public string Newbie4Text1      = "Newbie4Text1"; 
    public string Newbie4Text2      = "Newbie4Text2"; 

    //Newbie13
    public string Newbie13Text1     = "Newbie13Text1"; 
    public string Newbie13Text2     = "Newbie13Text2"; 
    public string Newbie13Text3     = "Newbie13Text3"; 
    public string Newbie13Text4     = "Newbie13Text4";

    //Newbie15
    public string Newbie15Text1 = "Newbie15Text1"; 
    public string Newbie15Text2 = "Newbie15Text2"; 
    public string Newbie15Text3 = "Newbie15Text3";

    //Newbie66
    public string Newbie66Text1 = "Newbie66Text1"; 
    public string Newbie66Text2 = "Newbie66Text2"; 
    public string Newbie66Text3 = "Newbie66Text3"; 
    public string Newbie66Text4 = "Newbie66Text4";

    //ByType Message
    public string FailConfirmationMoveType = "Add +5 Moves for";
    /// <summary>
    /// Like the move text above, these carry their amounts as literal numbers with no placeholder,
    /// so changing a bonus means changing the text.
    /// </summary>
    public string FailConfirmationTimeType = "Add +10 Seconds for";
    public string FailConfirmationBombType = "Add +5 to Bomb Timers";

    /// <summary>
    /// The key is the field name exactly as spelled here, "GiveupConfirmnationDetail"; any other
    /// spelling returns an empty string.
    /// </summary>
    public string GiveupConfirmnationDetail = "GiveupConfirmnationDetail";
    public string FailBoss = "FailBoss";
    
    public string FailConfirmationTitleMoveType = "FailConfirmationTitleMoveType"; 
    public string FailConfirmationTitleTimeType = "FailConfirmationTitleTimeType"; 
    public string FailConfirmationTitleBombType = "FailConfirmationTitleTimeType"; 

    //Send Friends
    public string AskMoreTime                   = "Ask More Time!";
    /// <summary>
    /// As in SendMoreMove, {0} follows "Level", and AskMoreTime and SendMoreTime pair the same way
    /// as the move texts.
    /// </summary>
    public string SendMoreTime                  = "Send Extra Time For Level {0}";

    //Extra Time
    public string AdsButtonFailConfirmMove = "AdsButtonFailConfirmMove";
    /// <summary>
    /// Both ads button texts, this one and the move one above, default to their own names.
    /// </summary>
    public string AdsButtonFailConfirmTime = "AdsButtonFailConfirmTime";
    public string ReengageMoreTime = "Has been stuck for \n{0} days! Send help with extra time!"; //{0}=InstalledDays

	//Google Sign-in
	public string GoogleAuthenticateFailedText = "Login Failed";
	public string GoogleAuthenticateFailedDetailText = "Google Play Services must be installed.";
	public string NoConnectText = "Unable to Connect";
	public string NoConnectDetailText = "Please check your internet connection and try again.";
	public string OK = "OK";

    //Weekend Event
    public string WeekendEntry = "Mysterious Temple appeared! Finish the Challenge and receive huge Rewards!";
    public string WeekendCooldown = "Mysterious Temple is lost! The Cubes are searching for it again!";
    public string WeekendFinish = "Congratulations! You’ve beaten the Mysterious Temple!";
    public string WeekendLevelRequire = "You need to clear level {0} first to enter Mysterious Temple!"; //{0}=RequireLevel

    //RATING POP-UP
    public string RateusTitle = "Enjoy our game?";
    public string RateusBody = "If you love Bounty Blast, please take a moment to rate it";
    public string RateusOk = "Rate this app";
    public string RateusCancel = "Close";

    //Access Phone Notification
    public string AccessPhoneAskingPermission = "Bounty Blast requires some permissions to access your phone to be able to save and load your progress without problems!";

    /**
     * New Localization Add On
     * For Replacing into XML Tag
     * */

    public string ChapterX                      = "Chapter {0}";
    /// <summary>
    /// Like ChapterX above, whose {0} takes the chapter number (3 gives "Chapter 3"), this field
    /// serves the tag replacement named in the block comment.
    /// </summary>
    public string NewChapter                    = "a New Chapter";

    /**
     * End Of New Localization Add On
     * */

    public string GetTextByName( string name )
    {
        // GetType() gives the runtime type, GetField finds a public field by exact name, GetValue
        // reads it from this instance, and ToString yields the text.
        try
        {
            // An unknown name makes GetField return null, and a null field value makes ToString
            // fail. Both throw NullReferenceException, as with GetTextByName("level") instead of
            // "Level".
            return GetType().GetField(name).GetValue(this).ToString();
        }
        catch (Exception)
        {
        		// Callers get an empty string instead of an exception, so a missing key simply
        		// yields no text.
        		return string.Empty;
        }
    }
}
