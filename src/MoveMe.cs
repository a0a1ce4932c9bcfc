/*
 * Builds a horizontally scrolling strip of leaderboard slots for one level and forwards input to
 * it. SetupFriendSlot clears the old slots, then either shows a login panel with one slot for the
 * player, or fills the strip. A logged-in strip has an invite-all slot, a ranked excerpt from
 * GetScoreRank, and random invitable friends up to nine slots. createFriendSlot places each slot
 * from eachFriendSlotRange, which SetupFriendSlot must set first. The strip's collider and slider
 * bounds are then sized to fit, and ProcessInput sends clicks to the slider and slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MoveMe : Element
{
    public Transform FriendSlotPrefab;
    public Transform SeparatorPerfab;
    public Transform LoginPanel;
    public Transform HourGlass;

    /// <summary>
    /// Extra horizontal space added after each slot's collider width when spacing slots.
    /// </summary>
    public float FriendSlotGap = 10;

    private Slider slider;
    /// <summary>
    /// Distance between slot centers: prefab collider width plus FriendSlotGap. It is set in
    /// SetupFriendSlot before any slot is placed.
    /// </summary>
    private float eachFriendSlotRange;
    private Vector2 startPoint;

    /// <summary>
    /// Spawned slots and separators are tracked so ClearFriendSlot can destroy them before the
    /// strip is rebuilt.
    /// </summary>
    private List<FriendSlot> friendSlotList = new List<FriendSlot>();
    private List<Transform> separatorList = new List<Transform>();

    public override void Initialize ()
    {
        AudioManager.inst.PlaySound(1007, 0f);
        base.Initialize ();
    }

    /// <summary>
    /// Does nothing when the base class has no animator.
    /// </summary>
    public void InitializeWithSlowAnim ()
    {
        if(( anim == null)) {
            return;
        }
        anim.SetBool("Initialized_Slow", true);
        anim.SetBool("Show", true);
    }

    /// <summary>
    /// The hourglass and the login panel are shown one at a time; HideHourGlass reverses this.
    /// </summary>
    public void ShowHourGlass ()
    {
        HourGlass.gameObject.SetActive(true);
        HourGlass.Find("Anim").GetComponent<Animator>().SetBool("Initialized", true);
        LoginPanel.gameObject.SetActive(false);
    }

    public void HideHourGlass ()
    {
        HourGlass.gameObject.SetActive(false);
        LoginPanel.gameObject.SetActive(true);
        LoginPanel.Find("ConnectButton/Anim").GetComponent<Animator>().SetBool("Initialized", true);
    }

    public void SetupFriendSlot (int levelId)
    {
        ClearFriendSlot();
        // For example, a collider 190 wide and a gap of 10 give a range of 200.
        this.eachFriendSlotRange = FriendSlotPrefab.GetComponent<BoxCollider2D>().size.x + FriendSlotGap;

        int userScore = UserProgressHandler.GetInstance().Controller.GetLevelHighScore(levelId);
        slider = GetComponent<Slider>();
        Transform holder = transform.Find("Anim");

        HourGlass.gameObject.SetActive(false);

        // When logged out, the slider is disabled and only the player's own score is shown, as
        // rank 1 at the first slot position.
        if (!PPLSDK.IsLoggedIn)
        {
            LoginPanel.gameObject.SetActive(true);
            slider.enabled = false;

            FriendSlot slot = (Instantiate(FriendSlotPrefab, Vector3.zero, Quaternion.identity) as Transform).GetComponent<FriendSlot>();
            slot.transform.parent = holder;
            slot.transform.localScale = Vector3.one;
            slot.transform.localPosition = new Vector3(90 , 0f, 0f);
            slot.SetupUserScore(userScore, 1);
            friendSlotList.Add(slot);
            return;
        }
        else
        {
            LoginPanel.gameObject.SetActive(false);
        }

        FriendScoreLevel friendScoreLevel = FriendProgressHandler.GetInstance().Controller.GetFriendScore(levelId);
        List<ScoreRank> list = GetScoreRank(friendScoreLevel, userScore);

        int position = 0;
        FriendSlot friendSlot = createFriendSlot(holder, position, false);
        friendSlot.SetupFriendInviteAll();
        friendSlotList.Add(friendSlot);
        position++;

        // A jump of more than one between consecutive ranks means GetScoreRank skipped entries, so
        // a separator goes in front of that slot. Every slot after it is shifted right.
        int previousRank = 1;
        bool wasSeparatorAdded = false;
        foreach (var each in list)
        {
            bool isToAddSeparator = each.rank - previousRank > 1;
            if (isToAddSeparator)
            {
                wasSeparatorAdded = true;

            }
            FriendSlot slot = createFriendSlot(holder, position, wasSeparatorAdded, isToAddSeparator);
            if (each.isUser)
            {
                slot.SetupUserScore(each.score, each.rank);
            }
            else
            {
                slot.SetupFriendScore(each.socialId, each.score, each.rank);
            }

            position++;
            friendSlotList.Add(slot);
            previousRank = each.rank;
        }

        // Invitable friends top the strip up to nine slots in total. They are drawn in random
        // order without repeats, and the unused indices are passed to each slot.
        if (position < 3 * 3)
        {
            int numberOfInvitableToShow = 9 - position;
            InvitableFriendList invitableFriendList =  PPLSDK.FriendStore.GetInvitableFriendList();
            if ((invitableFriendList != null) && (invitableFriendList.Count > 0))
            {
                if (numberOfInvitableToShow > invitableFriendList.Count)
                {
                    numberOfInvitableToShow = invitableFriendList.Count;
                }
                List<int> possiblePositionList = generateUniuqeRandomRage(invitableFriendList.Count);

                for (int i = 0; i < numberOfInvitableToShow; i++)
                {
                    int index = possiblePositionList.First();
                    possiblePositionList.Remove(index);
                    InvitableFriendData invitableFriend = invitableFriendList.ElementAt(index);

                    friendSlot = createFriendSlot(holder, position, wasSeparatorAdded);
                    friendSlot.SetupFriendInvite(invitableFriend, possiblePositionList);
                    friendSlotList.Add(friendSlot);
                    position++;
                }
            }
        }

        BoxCollider2D col = GetComponent<BoxCollider2D>();
        // Width covers every placed slot plus the separator's 70 units. The offset of half the
        // width puts the collider's left edge at this object's origin.
        var newWidth = position * eachFriendSlotRange;
        if (wasSeparatorAdded)
        {
            newWidth += 70;
        }
        col.size = new Vector2(newWidth, 200);
        col.offset = new Vector2(newWidth / 2, 0);

        // Five slots fit without scrolling. With range 200 and nine slots, the width is 1800 and
        // Bottom = Top + 1000 - 1800 = Top - 800, which is the overflow width.
        if(position > 5)
        {
            slider.Bottom = slider.Top + 5 * eachFriendSlotRange - newWidth;
        }
        else
        {
            slider.Bottom = slider.Top;
        }
        slider.enabled = true;
    }

    /// <summary>
    /// Returns a random permutation of 0..length-1 by drawing and removing a random remaining index
    /// each step. For example, length 3 could give [2, 0, 1].
    /// </summary>
    List<int> generateUniuqeRandomRage(int length)
    {
        List<int> startList = new List<int>();
        for (int i = 0; i < length; i++)
        {
            startList.Add(i);
        }
        int[] random = new int[length];
        for (int i = 0; i < length; i++)
        {
            int position = UnityEngine.Random.Range(0, startList.Count);
            random[i] = startList[position];
            startList.RemoveAt(position);
        }
        return random.ToList();
    }

    /// <summary>
    /// Slots sit at 90 + position * range, plus 70 once any separator exists. A separator sits 110
    /// past the previous slot. With range 200 and position 3, the separator is at 600 and the slot
    /// at 760.
    /// </summary>
    FriendSlot createFriendSlot(Transform parent, int position, bool wasSeparatorAdded, bool isToCeateSeparatorInFront=false)
    {
        if (isToCeateSeparatorInFront)
        {
            Transform separator = Instantiate(SeparatorPerfab, Vector3.zero, Quaternion.identity) as Transform;
            separator.parent = parent;
            separator.localScale = Vector3.one;
            separator.localPosition = new Vector3(90 + (position - 1) * eachFriendSlotRange + 110, 0f, 0f);
            separatorList.Add(separator);
        }

        FriendSlot friendSlot = (Instantiate(FriendSlotPrefab, Vector3.zero, Quaternion.identity) as Transform).GetComponent<FriendSlot>();
        friendSlot.transform.parent = parent;
        friendSlot.transform.localScale = Vector3.one;
        float posX = 90 + (position) * eachFriendSlotRange;
        if (wasSeparatorAdded || isToCeateSeparatorInFront)
        {
            posX += 70;
        }
        friendSlot.transform.localPosition = new Vector3(posX, 0f, 0f);
        return friendSlot;
    }

    /// <summary>
    /// Returns null below three slots. The player is ranked among friends with a positive score.
    /// </summary>
    private List<ScoreRank> GetScoreRank(FriendScoreLevel friendScoreLevel, int userScore, int numberOfSlot=7)
    {
        if (numberOfSlot < 3)
        {
            return null;
        }

        List<ScoreRank> result = new List<ScoreRank>();

        // With no scored friends, the player is the only entry at rank 1.
        if ((friendScoreLevel == null) ||
            (friendScoreLevel.FriendScoreList.Count((m) => m.Score > 0) == 0))
        {
            result.Add(new ScoreRank() { score = userScore, rank = 1, isUser = true });
            return result;
        }

        List<FriendScore> allScored = friendScoreLevel.FriendScoreList.FindAll((m) => m.Score > 0).OrderByDescending((n) => n.Score).ToList ();

        // The player goes before the first friend with a strictly lower score, so ties rank the
        // player below equal friends. With no lower scorer, the player is appended last.
        int insertPostion = allScored.FindIndex((m) => m.Score < userScore);
        if (insertPostion == -1)
        {
            allScored.Add(new FriendScore() { Score = userScore, SocialId = "Me" });
        }
        else
        {
            allScored.Insert(insertPostion, new FriendScore() { Score = userScore, SocialId = "Me" });
        }

        // If everything fits, or the player lands in the top slots, the top entries get
        // consecutive ranks.
        if ((allScored.Count <= numberOfSlot) || ((insertPostion < numberOfSlot) && (insertPostion >= 0)))
        {
            int rank = 1;
            int count = allScored.Count > numberOfSlot ? numberOfSlot : allScored.Count;
            foreach (var each in allScored.GetRange(0, count))
            {
                result.Add(new ScoreRank() { score = each.Score, socialId = each.SocialId, isUser = each.SocialId == "Me", rank = rank++ });
            }
        }
        else
        {
            // Otherwise, the top numberOfSlot - 3 entries are kept, then three entries around the
            // player. For example, with ten friends and the player inserted at index 8, ranks 1-4
            // are followed by ranks 8, 9 and 10.
            for (int i = 0; i < numberOfSlot - 3; i++)
            {
                var each = allScored[i];
                result.Add(new ScoreRank() { score = each.Score, socialId = each.SocialId, isUser = each.SocialId == "Me", rank = 1 + i });
            }
            // An appended player is last, so the last three entries are taken. An inserted player
            // always has a friend after them, so insertPostion + 1 is in range.
            int start = insertPostion != -1 ? insertPostion - 1 : allScored.Count - 3;
            int endPosition = insertPostion != -1 ? insertPostion + 1 : allScored.Count - 1;
            for (int i = start; i <= endPosition; i++)
            {
                var each = allScored[i];
                result.Add(new ScoreRank() { score = each.Score, socialId = each.SocialId, isUser = each.SocialId == "Me", rank = i + 1});
            }
        }

        return result;
    }

    /// <summary>
    /// Destroys the spawned objects and empties both lists, so rebuilding does not stack old slots.
    /// </summary>
    void ClearFriendSlot ()
    {
        for(int i = 0; i < friendSlotList.Count; i++) {
            Destroy(friendSlotList[i].gameObject);
        }
        friendSlotList.Clear();
        for(int i = 0; i < separatorList.Count; i++) {
            Destroy(separatorList[i].gameObject);
        }
        separatorList.Clear();
    }

    internal struct ScoreRank
    {
        public int score;
        public int rank;
        public string socialId;
        public bool isUser;
    }

    /// <summary>
    /// The slider only gets input while logged in, and its result is ignored. Slots are tried in
    /// order, and the first one that handles the input ends the loop with true.
    /// </summary>
    public virtual bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if (PPLSDK.IsLoggedIn && (slider != null))
        {
            if (slider.ProcessInput(pressed, hold, released, ray))
            {
            }
        }

        foreach (var each in friendSlotList)
        {
            if (each.ProcessInput(pressed, hold, released, ray, slider.IsValidClick))
            {
                return true;
            }
        }

        return false;
    }
}
