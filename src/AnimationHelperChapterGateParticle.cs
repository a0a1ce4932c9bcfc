/*
 * Plays a particle-and-glow sequence for unlocking one of three slots. SetUnlockingSlotNo picks
 * the slot that PlayParticleWave later uses to aim the wave particle and glow the matching
 * picture. Then, 1.6 seconds later, SeqFinish runs the callback passed to SetSeqFinishCallback and
 * clears it. Other methods play further particle systems, glow fixed sets of pictures or swap the
 * key sprite.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class AnimationHelperChapterGateParticle : MonoBehaviour 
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
        // Each slot sets its own fixed wave rotation and glows its own picture.
        if (unlockingSlotNo == 1)
        {
            WaveParticle.transform.localEulerAngles = new Vector3(-83, -90, 90);
            Pic1Anim.Play();
        }
        else if (unlockingSlotNo == 2)
        {
            WaveParticle.transform.localEulerAngles = new Vector3(-65, 90, -90);
            Pic2Anim.Play();
        }
        else if (unlockingSlotNo == 3)
        {
            WaveParticle.transform.localEulerAngles = new Vector3(-43, 90, -90);
            Pic3Anim.Play();
        }
        else
        {
            // A slot number outside 1 to 3 returns here, so no wave plays and the finish callback
            // is never scheduled.
            return;
        }
        
        WaveParticle.Play();

        StartCoroutine(delaySeqFinish(1.6f));
    }
    
    private IEnumerator delaySeqFinish(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        SeqFinish();
    }
    
    public void SeqFinish()
    {
        // Clearing after the call means a callback fires at most once; a later SeqFinish with no
        // new callback does nothing.
        if (seqFinishCallback != null)
        {
            seqFinishCallback();
        }
        seqFinishCallback = null;
    }
    
    public void SetSeqFinishCallback(Action callback)
    {
        seqFinishCallback = callback;
    }
    
	public void SetKeySprite(int frame)
	{
		// The sprite name is "key" plus the frame number, so frame 2 gives key2.
		KeySprite.GetComponent<SwitchSprite>().ChangeSprite("key" + frame);
	}
	
	public void PlayParticleFirework2()
	{
	    FireworkParticle2.Play();
	}
    
    public void PlayParticleWave2()
    {
        // The wave methods play shrinking tails of the same set: particles 2 to 4, then 3 and 4,
        // then only 4.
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
        // The glow methods light fixed sets ending at picture 3: all three, then 2 and 3, then
        // only 3.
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
    
    public void GlowPicNo(int pic)
    {
        // A value outside 1 to 3 plays nothing.
        if (pic.Equals(1))
            Pic1Anim.Play();
        if (pic.Equals(2))
            Pic2Anim.Play();
        if (pic.Equals(3))
            Pic3Anim.Play();
    }
}
