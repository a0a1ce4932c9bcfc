/*
 * Holds the in-memory gold, heart and timestamp values of one UserItem and applies game rules
 * before writing them. Hearts regenerate one at a time: a heart is due HeartCooldown seconds after
 * MostRecentTimeStamp, and UpdateHeart, polled repeatedly, adds it and moves the timestamp forward
 * by exactly one cooldown. Capacity comes from GetHeartSlotCount, which depends on whether a
 * configured permanent booster is owned. Heart changes raise HeartChangeEvent, plus HeartAddEvent
 * or DataChangeEvent, for listeners that display or save the values.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UserItemController  
{
    private UserItem userItem;

    public UserItemController(UserItem userItem)
    {
        this.userItem = userItem;
    }

    public event Action<int> GoldChangeEvent;
    public event Action DataChangeEvent;

    public int Gold
    {
        get
        {
            return userItem.Gold;
        }

        set
        {
            // Negative values are ignored with a warning; gold changes raise GoldChangeEvent but
            // not DataChangeEvent.
            if (value < 0)
            {
                Debug.LogWarning("[UserData] Set Gold error, gold cannot be less than 0");
                return;
            }
            userItem.Gold = value;

            if (GoldChangeEvent != null)
            {
                GoldChangeEvent(value);
            }
        }
    }

    public bool IsJustPassLevel
    {
        get
        {
            return userItem.IsJustPassLevel;
        }

        set
        {
            userItem.IsJustPassLevel = value;
			if (DataChangeEvent != null)
			{
				DataChangeEvent();
			}
        }
    }

    public int Hearts
    {
        get
        {
            return userItem.Hearts;
        }
    }

    public DateTime MostRecentTimeStamp
    {
        get
        {
            return userItem.MostRecentTimeStamp;
        }

        set
        {
            userItem.MostRecentTimeStamp = value;
        }
    }

    public int GetHeartSlotCount()
    {
        List<string> plist = PPLSDK.PlayerProgressStore.GetPlayerProgress().PermanentBoosterList;

        // Owning the configured max-heart booster switches capacity from DefaultHeartSlot to
        // ExtraHeartSlot.
        if (plist.Contains(PPLSDKConfig.inst.PlusMaxHeartBoosterName))
            return PPLSDKConfig.inst.ExtraHeartSlot;
        else
            return PPLSDKConfig.inst.DefaultHeartSlot;
    }

    public bool IsHeartFull()
    {
        return Hearts >= GetHeartSlotCount();
    }

    public TimeSpan GetTimeToNextHeartFulfilment()
    {
        if (IsHeartFull() == false)
        {
            // Result is the time remaining until the next heart and goes negative once that heart
            // is overdue; a full count returns zero.
            TimeSpan timeSinceLastHeart = MostRecentTimeStamp.AddSeconds(PPLSDKConfig.inst.HeartCooldown) - DateTime.Now;
            return timeSinceLastHeart;
        }
        else
        {
            return new TimeSpan();
        }
    }

    /// <summary>
    /// Return true if update heart, otherwise return false
    /// </summary>
    public bool UpdateHeart()
    {
        if (IsHeartFull())
            return false;

        if (GetTimeToNextHeartFulfilment().TotalSeconds <= 0d)
        {
            userItem.Hearts += 1;
            // Advancing by one cooldown rather than to now keeps the leftover time: with a 600 s
            // cooldown, timestamp 10:00, now 10:25 and 2 of 5 hearts, successive calls give 3
            // (timestamp 10:10), then 4 (10:20), then false until 10:30.
            MostRecentTimeStamp = MostRecentTimeStamp.AddSeconds(PPLSDKConfig.inst.HeartCooldown);

            if (HeartAddEvent != null)
            {
                HeartAddEvent(1);
            }

            if (HeartChangeEvent != null)
            {
                HeartChangeEvent(userItem.Hearts);
            }

			if (DataChangeEvent != null)
			{
				DataChangeEvent();
			}

            return true;
        }
        else
        {
            return false;
        }
    }

    public bool UseHeart(uint NumberOfHeartUse)
    {
        // Asking for more hearts than are held fails with no change; asking for exactly Hearts
        // brings the count to zero.
        if (NumberOfHeartUse > Hearts)
        {
            Debug.LogWarning("[UserData] Set Heart error, heart cannot be less than 0");
            return false;
        }

        // The regeneration clock only runs below capacity, so spending from a full count starts it
        // now, while spending below capacity keeps the current countdown.
        if (IsHeartFull())
        {
            MostRecentTimeStamp = DateTime.Now;
        }
        userItem.Hearts -= (int)NumberOfHeartUse;

        if (HeartChangeEvent != null)
        {
            HeartChangeEvent(userItem.Hearts);
        }

        if (DataChangeEvent != null)
        {
            DataChangeEvent();
        }

        return true;
    }

    public bool AddHeart(uint NumberOfHeartAdd)
    {
        // uint plus int is evaluated as long, so nothing wraps. With 5 slots and 4 hearts, adding
        // 1 succeeds and adding 2 (total 6) is rejected whole; the timestamp is left alone either
        // way.
        if (NumberOfHeartAdd + Hearts > GetHeartSlotCount())
        {
            Debug.Log("[UserData] Heart is already full : " + GetHeartSlotCount());
            return false;
        }

        userItem.Hearts += (int)NumberOfHeartAdd;

        if (HeartAddEvent != null)
        {
            HeartAddEvent((int)NumberOfHeartAdd);
        }

        if (HeartChangeEvent != null)
        {
            HeartChangeEvent(userItem.Hearts);
        }

        if (DataChangeEvent != null)
        {
            DataChangeEvent();
        }

        return true;
    }

    public void SetHeart(int heart)
    {

        // Events fire only if the requested value differs from the stored one, and they report the
        // clamped value: with 5 slots, SetHeart(8) stores and reports 5.
        if (userItem.Hearts != heart)
        {
            userItem.Hearts = heart;
            userItem.Hearts = Mathf.Clamp(userItem.Hearts, 0, GetHeartSlotCount());
            if (HeartChangeEvent != null)
            {
                HeartChangeEvent(userItem.Hearts);
            }

			if (DataChangeEvent != null)
			{
				DataChangeEvent();
			}
        }
    }


    public void DebugRefillFullHeart()
    {
        // A no-op outside debug builds.
        if (Debug.isDebugBuild == false)
        {
            return;
        }

        if (HeartAddEvent != null)
        {
            // Receives the number of hearts being filled, computed before the count is set to
            // capacity.
            HeartAddEvent(GetHeartSlotCount() - userItem.Hearts);
        }
        userItem.Hearts = GetHeartSlotCount();

        if (HeartChangeEvent != null)
        {
            HeartChangeEvent(userItem.Hearts);
        }

        if (DataChangeEvent != null)
        {
            DataChangeEvent();
        }
    }

    public event Action<int> HeartChangeEvent;
    public event Action<int> HeartAddEvent;
}
