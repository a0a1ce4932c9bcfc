/*
 * Drives the booster tutorial's animations: the button, booster object, blocker, remove-colour and
 * gauge animators, the shattered-cube particles and a timed tile shuffle. PlayShuffleSequence
 * starts a coroutine that, one cube at a time, parents each cube under an effect transform and
 * triggers its out animation. After a pause, a second coroutine moves the effects to their
 * destination tiles in staggered groups, triggers their in animation and gives each cube back to
 * the effect's parent. The same class also sits on each effect's child named "Anim", where it
 * stores the paired cube so ShuffleSequence_ShowCube and ShuffleSequence_HideCube can toggle it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimationHelper_BoosterTutorial : MonoBehaviour
{
    public Animator BoosterBtnAnimator;
    public Animator BoosterObjAnimator;

    public Animator BlockerEffectAnimator;

    public Animator[] BoosterRemoveColorAnimators;


    #region Shuffle Tile Sequence

    public Transform[] ShuffleCubes;
    public Transform[] ShuffleCubes_DestTile;
    public Transform[] ShuffleFx_Prefab;
    /// <summary>
    /// Set at runtime on the "Anim" child of each shuffle effect by the hide coroutine, and read
    /// back when that effect is shown or its cube is toggled.
    /// </summary>
    [HideInInspector]
    public Transform ShuffleCube_PairCube = null;

    /// <summary>
    /// Holds the effects in processing order, so index i pairs with ShuffleCubes[i] and
    /// ShuffleCubes_DestTile[i].
    /// </summary>
    List<Transform> ShuffleFxTempGrp;


    /// <summary>
    /// Puts the twelve cubes named "Cube{x}-{y}" (x from 1 to 4, y from 1 to 3) under the first
    /// cube's parent onto a grid 100 units apart; for example, Cube1-1 goes to (-50, 500) and
    /// Cube4-3 to (250, 300).
    /// </summary>
    void ShuffleSequence_SetupCube()
    {
        Transform parent = ShuffleCubes[0].parent;

        for (int x = 1; x <= 4; x++)
        {
            for (int y = 1; y <= 3; y++)
            {
                parent.Find("Cube" + x + "-" + y).localPosition = new Vector3(-150 + 100 * x, 600 - 100 * y, 0);
            }
        }
    }

    IEnumerator ShuffleSequenceHideCoroutine()
    {
        ShuffleFxTempGrp = new List<Transform>();

        int i = 0;
        // ShuffleCubes needs at least as many entries as ShuffleFx_Prefab. Each effect is placed
        // 32 units below its cube and moved to the cube's parent, and the cube is reparented under
        // it so it follows the effect's animation.
        foreach (Transform fx in ShuffleFx_Prefab)
        {
            Transform t = ShuffleCubes[i];
            fx.position = t.position + new Vector3(0, -32, 0);
            fx.parent = t.parent;
            fx.Find("Anim").GetComponent<Animator>().SetTrigger("TriggerOut");
            t.parent = fx;
            fx.Find("Anim").GetComponent<AnimationHelper_BoosterTutorial>().ShuffleCube_PairCube = t;
            ShuffleFxTempGrp.Add(fx);

            // Staggers the start of each effect by 0.05 seconds.
            yield return new WaitForSeconds(.05f);
            i++;
        }

        //Wait for anim
        yield return new WaitForSeconds(1f);
        StartCoroutine(ShuffleSequenceShowCoroutine());
    }

    /// <summary>
    /// Reveals the effects in groups of 1, 4, 5 and 2, with 0.1 seconds between groups; it indexes
    /// 0 to 11, so it needs twelve effects and twelve destination tiles.
    /// </summary>
    IEnumerator ShuffleSequenceShowCoroutine()
    {
        ShuffleSequence_ProcessShow(0);

        yield return new WaitForSeconds(.1f);

        ShuffleSequence_ProcessShow(1);
        ShuffleSequence_ProcessShow(2);
        ShuffleSequence_ProcessShow(3);
        ShuffleSequence_ProcessShow(4);

        yield return new WaitForSeconds(.1f);

        ShuffleSequence_ProcessShow(5);
        ShuffleSequence_ProcessShow(6);
        ShuffleSequence_ProcessShow(7);
        ShuffleSequence_ProcessShow(8);
        ShuffleSequence_ProcessShow(9);

        yield return new WaitForSeconds(.1f);

        ShuffleSequence_ProcessShow(10);
        ShuffleSequence_ProcessShow(11);
    }

    void ShuffleSequence_ProcessShow(int i)
    {
        Transform t = ShuffleFxTempGrp[i];
        t.Find("Anim").GetComponent<Animator>().SetTrigger("TriggerIn");
        Transform t_Dest = ShuffleCubes_DestTile[i];
        // Uses the destination tile's local x, and its local y plus 10, as the effect's local
        // position.
        t.localPosition = new Vector3(t_Dest.localPosition.x, t_Dest.localPosition.y + 10, 0);

        Transform tempTrans = t.Find("Anim").GetComponent<AnimationHelper_BoosterTutorial>().ShuffleCube_PairCube;
        // Hands the cube back to the effect's parent so it stops following the effect; setting
        // parent keeps its current world position.
        tempTrans.parent = t.parent;
    }

    public void ShuffleSequence_ShowCube()
    {
        // Reads ShuffleCube_PairCube from this same component, so this only acts on the "Anim"
        // instances where the hide coroutine stored a cube.
        Transform pairCube = base.transform.GetComponent<AnimationHelper_BoosterTutorial>().ShuffleCube_PairCube;
        pairCube.gameObject.SetActive(true);
    }

    public void ShuffleSequence_HideCube()
    {
        Transform pairCube = base.transform.GetComponent<AnimationHelper_BoosterTutorial>().ShuffleCube_PairCube;
        pairCube.gameObject.SetActive(false);
    }

    #endregion

    public Animator GuageTutorialAnimator;

    public void GuageTrigger()
    {
        GuageTutorialAnimator.SetTrigger("StopwatchChangeStage");
    }

    public ParticleSystem CubeShatteredParticle;
    public Transform[] CubeShatteredTargetPos;

    public void PlayShatteredFX()
    {
    	if(CubeShatteredTargetPos.Length == 0)
    		return;

    	 // For each target, spawns a shattered-cube particle 50 units above it and parents it to
    	 // the target. It then moves the particle 10 units toward negative z in its own space,
    	 // halves it in x and y, and switches it to texture index 3 through ParticleResize.
    	 for(int i = 0; i < CubeShatteredTargetPos.Length; i++)
    	 {
    	 	ParticleSystem CubeShatteredEffect = (ParticleSystem)Instantiate(CubeShatteredParticle, new Vector3(CubeShatteredTargetPos[i].position.x, CubeShatteredTargetPos[i].position.y + 50f , CubeShatteredTargetPos[i].position.z), Quaternion.identity);
	        CubeShatteredEffect.transform.parent = CubeShatteredTargetPos[i];  
            CubeShatteredEffect.transform.Translate(new Vector3(0.0f, 0.0f, -10f));
            CubeShatteredEffect.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
	 		CubeShatteredEffect.GetComponent<ParticleResize>().SwitchTexture(3);
	 	}
    }

    public void StartBoosterBtnAnimation()
    {
        BoosterBtnAnimator.SetBool("Play", true);
    }

    public void StopBoosterBtnAnimation()
    {
        BoosterBtnAnimator.SetBool("Play", false);
    }

    public void PlayBoosterObjAnimator()
    {
        BoosterObjAnimator.Play("run");
    }

    public void PlayBlockerEffect()
    {
        BlockerEffectAnimator.SetTrigger("EntryAnimationTrigger");
    }

    /// <summary>
    /// i indexes BoosterRemoveColorAnimators directly; ResetRemoveColorEffect clears the flag on
    /// all of them.
    /// </summary>
    public void PlayRemoveColorEffect(int i)
    {
        BoosterRemoveColorAnimators[i].SetBool("run", true);
    }

    public void ResetRemoveColorEffect()
    {
        for(int i = 0; i < BoosterRemoveColorAnimators.Length; i++)
        {
            BoosterRemoveColorAnimators[i].SetBool("run", false);
        }
    }

    public void PlayShuffleSequence()
    {
        StartCoroutine(ShuffleSequenceHideCoroutine());
    }

    public void ResetGuageIndicator()
    {
        GuageTutorialAnimator.SetTrigger("Reset");
    }
}
