/*
 * Drives an on-screen finger hint whose animator plays a one-, two- or three-second hold depending
 * on a time limit. SetupSceneObject must be called first: it binds the transform and animator,
 * scales the hint for screen density and hides it. PlayIndicator shows the hint and starts a hold,
 * and Update hides it again once the animator reaches "Finish".
 */
using UnityEngine;

public class FingerIndicator
{
    private Transform indicatorObj;
    private Animator anim;

    public FingerIndicator()
    {
       
    }

    public void SetPosition(Vector2 position)
    {
        if (indicatorObj != null)
        {
            indicatorObj.position =
                new Vector3(position.x,
                    position.y,
                    indicatorObj.position.z);
        }
    }

    public void SetupSceneObject(Transform indicatorObject)
    {
        indicatorObj = indicatorObject;
        anim = indicatorObj.GetComponentInChildren<Animator>();


        float dpi;
        // When Screen.dpi is 0 (density unknown), 326 is used instead.
        if (Screen.dpi == 0)
        {
            dpi = 326;
        }
        else
        {
            dpi = Screen.dpi;
        }

        float baseResolution = 320f;
        // A 320 dpi base means that at 326 dpi the scale is about 0.98, and at 640 dpi it is 0.5.
        float scaleValue = baseResolution / dpi;

        indicatorObj.localScale = new Vector3(1 * scaleValue, 1 * scaleValue, 1);
        
        ShowIndicator(false);
    }

    public void ShowIndicator(bool show)
    {
        indicatorObj.gameObject.SetActive(show);
    }

    const int TIMELIMITATION_DEFAULT = 1;
    const int TIMELIMITATION_WITH1BOOSTER= 2;
    const int TIMELIMITATION_WITH2BOOSTER = 3;


    public void PlayIndicator(int timeLimitation)
    {
        // -1 means no indicator; the hint stays hidden.
        if (timeLimitation == -1)
        {
            return;
        }
        ShowIndicator(true);
        

        // A hold starts only from the "Idle" state, so calls made during a running hold do
        // nothing. A value other than 1, 2 or 3 shows the hint without firing any trigger.
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            isIdle = false;
            switch (timeLimitation)
            {    
                case TIMELIMITATION_DEFAULT:
                    anim.SetTrigger("Hold1Sec");
                    break;

                case TIMELIMITATION_WITH1BOOSTER:
                    anim.SetTrigger("Hold2Sec");
                    break;

                case TIMELIMITATION_WITH2BOOSTER:
                    anim.SetTrigger("Hold3Sec");
                    break;
            }
        }

    }

    public void ResetIndicator()
    {
        ShowIndicator(false);
        if (anim != null && anim.gameObject.activeInHierarchy) {
            anim.CrossFade("Idle", 0f);
        }
    }

    private bool isIdle = true;
    /// <summary>
    /// Call each frame. When a hold reaches "Finish", the hint is hidden and isIdle is set so the
    /// check stops.
    /// </summary>
    public void Update()
    {
        if (isIdle == false)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Finish"))
            {
                isIdle = true;
                ShowIndicator(false);
            }
        }
    }
}
