/*
 * Coroutines that play the portal's fly-in and fly-out animations; fly-in waits until animator
 * layer 1 settles in Idle, and fly-out waits a fixed second.
 */
using UnityEngine;
using System.Collections;

public class ButtonMapPortal : Button2D
{
    public IEnumerator PlayFlyInAnimation()
    {
        anim.SetTrigger("FlyIn");
        yield return new WaitForEndOfFrame();
        while (anim.GetCurrentAnimatorStateInfo(1).IsName("Idle") == false || anim.IsInTransition(1))
        {
            yield return null;
        }
    }

    public IEnumerator PlayFlyOutAnimation()
    {
        anim.SetTrigger("FlyOut");
        yield return new WaitForSeconds(1f);
    }
}
