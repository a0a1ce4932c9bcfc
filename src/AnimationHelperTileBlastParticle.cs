/*
 * Plays the particle effects and picture animations of a slot-unlock sequence through public
 * methods that are called in turn. SetUnlockingSlotNo must be set before PlayParticleWave runs.
 * For slots 1 to 3, PlayParticleWave aims the wave particle, glows the matching picture and, after
 * 1.6 seconds, runs the one-shot callback stored by SetSeqFinishCallback. The other methods start
 * fixed subsets of the extra wave particles and picture animations. SetKeySprite swaps the key
 * image by frame number.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class AnimationHelperTileBlastParticle : MonoBehaviour
{
    public ParticleSystem FireworkParticle;

    public ParticleSystem WaveParticle;
    public Transform KeySprite;
    public Animation Pic1Anim;
    public Animation Pic2Anim;
    public Animation Pic3Anim;

    public ParticleSystem FireworkParticle2;
    public ParticleSystem WaveParticle2;
    public ParticleSystem WaveParticle3;
    public ParticleSystem WaveParticle4;

    /// <summary>
    /// Only PlayParticleWave reads this; any value other than 1, 2 or 3 makes it return without
    /// playing anything or scheduling the finish callback.
    /// </summary>
    private int unlockingSlotNo;
    private Action seqFinishCallback;

    public void SetUnlockingSlotNo(int no)
    {
        unlockingSlotNo = no;
    }

    public void PlayParticleFirework()
    {
        FireworkParticle.Play();
    }

    public void PlayParticleWave()
    {
        if(unlockingSlotNo == 1)
        {
            WaveParticle.transform.localEulerAngles = new Vector3(-83f, -90f, 90f);
            Pic1Anim.Play();
        }
        else if(unlockingSlotNo == 2)
        {
            WaveParticle.transform.localEulerAngles = new Vector3(-65f, 90f, -90f);
            Pic2Anim.Play();
        }
        else if(unlockingSlotNo == 3)
        {
            WaveParticle.transform.localEulerAngles = new Vector3(-43f, 90f, -90f);
            Pic3Anim.Play();
        }
        else
            return;

        WaveParticle.Play();

        StartCoroutine(delaySeqFinish(1.6f));
    }

    IEnumerator delaySeqFinish(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        SeqFinish();
    }

    public void SeqFinish()
    {
        // The callback is cleared after it runs, so a callback set once fires at most once, and a
        // later SeqFinish with nothing new set does nothing.
        Action temp = seqFinishCallback;
        if(temp != null)
            temp();
        seqFinishCallback = null;
    }

    public void SetSeqFinishCallback(Action callback)
    {
        seqFinishCallback = callback;
    }

    public void SetKeySprite(int frame)
    {
        // Finds the sprite named "key" plus the frame number on the SwitchSprite attached to
        // KeySprite; for example, frame 2 gives "key2".
        KeySprite.GetComponent<SwitchSprite>().ChangeSprite("key" + frame);
    }

    public void PlayParticleFirework2()
    {
        FireworkParticle2.Play();
    }

    public void PlayParticleWave2()
    {
        WaveParticle2.Play();
        WaveParticle3.Play();
        WaveParticle4.Play();
    }

    public void PlayParticleWave3()
    {
        WaveParticle3.Play();
        WaveParticle4.Play();
    }

    public void PlayParticleWave4()
    {
        WaveParticle4.Play();
    }

    public void GlowAllPics()
    {
        Pic1Anim.Play();
        Pic2Anim.Play();
        Pic3Anim.Play();
    }
    public void Glow2Pics()
    {
        Pic2Anim.Play();
        Pic3Anim.Play();
    }
    public void Glow1Pic()
    {
        Pic3Anim.Play();
    }
}
