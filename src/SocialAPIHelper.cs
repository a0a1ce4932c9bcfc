/*
 * Thin wrapper over Unity's Social API for sign-in, achievements, leaderboard scores and the
 * platform's built-in screens. Each reporting method passes the platform's success flag to an
 * optional callback, which is skipped when null. Revealing an achievement reports 0 progress and
 * unlocking it reports 100. The methods are virtual, so a subclass can replace the platform calls.
 */
using UnityEngine;

 
 
public class SocialAPIHelper
{
    public delegate void OnCompleteDelegate(bool success);

    public SocialAPIHelper()
    {
    }

    public virtual void SignIn(SocialAPIHelper.OnCompleteDelegate onComplete)
    {
        Social.localUser.Authenticate((bool success) =>
        {
            if (onComplete != null)
            {
                onComplete(success);
            }
        });
    }

    public virtual void RevealAchievement(string id, SocialAPIHelper.OnCompleteDelegate onComplete)
    {
        Social.ReportProgress(id, 0.0, (bool success) =>
        {
            if (onComplete != null)
            {
                onComplete(success);
            }
        });
    }

    public virtual void UnlockAchievement(string id, SocialAPIHelper.OnCompleteDelegate onComplete)
    {
        Social.ReportProgress(id, 100.0, (bool success) =>
        {
            if (onComplete != null)
            {
                onComplete(success);
            }
        });
    }

    public virtual void PostScore(string leaderboardId, int score, SocialAPIHelper.OnCompleteDelegate onComplete)
    {
        // The int score is widened to long because ReportScore takes a long.
        Social.ReportScore((long)score, leaderboardId, (bool success) =>
        {
            if (onComplete != null)
            {
                onComplete(success);
            }
        });
    }

    public virtual void ShowAchievementUI()
    {
        Social.ShowAchievementsUI();
    }

    public virtual void ShowLeaderboardUI()
    {
        Social.ShowLeaderboardUI();
    }
}
