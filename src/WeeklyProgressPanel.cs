/*
 * Builds a one-clip animation queue for a level result and plays it step by step.
 * SetProgressAnimation must run first, because it fills the queue and resets the cursor.
 * GetNextAnimationLength gives the length of the clip PlayNext would play next, and both stop
 * acting once the queue is used up.
 */
using UnityEngine;

public class WeeklyProgressPanel : MonoBehaviour
{
    [SerializeField]
    private Animation progressAnim;

    private string[] progressAnimSequence;

    private int sequence = 0;

    public void SetProgressAnimation(int levelId, bool isWin)
    {
        sequence = 0;

        if (isWin)
        {
            // A win animates from levelId to the next step, capped at X past 3: levelId 2 gives
            // 2winto3, and levelId 3 gives 3wintoX.
            string dstName = ((levelId + 1) <= 3) ? (levelId + 1).ToString() : "X";

            progressAnimSequence =
                new string[]
                {
                    levelId.ToString() + "winto" + dstName,
                };

        }
        else
        {
            // A loss uses the next step's number, e.g. levelId 1 gives 2fail.
            progressAnimSequence =
                new string[]
                {

                    (levelId + 1).ToString() + "fail",
                };
           
        }
    }

    public float GetNextAnimationLength()
    {
        if(sequence < progressAnimSequence.Length)
            return progressAnim.GetClip(progressAnimSequence[sequence]).length;
        else
            return 0.0f;
    }

    public void PlayNext()
    {
        if (sequence < progressAnimSequence.Length)
        {
            progressAnim.Play(progressAnimSequence[sequence]);
            ++sequence;
        }
    }
}
