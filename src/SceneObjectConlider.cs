/*
 * A scene prop that reacts to 2D triggers: entering plays a random clip from its Animation, and
 * tree objects also drop leaves with sounds. When something leaves a non-tree object, it reports
 * that object to LoaderGameManager as a missed cube, queuing it for despawn by name and easing the
 * difficulty.
 */
using UnityEngine;

public class SceneObjectConlider : MonoBehaviour {

    public bool IsTreeObject;
    public Transform LeafPrefab;
    public Animation Animation = null;

    int totalClip;

    void Start()
    {
        // Stopping autoplay lets the isPlaying check gate the triggered clips, and the clip count
        // is cached to bound the random index.
        Animation.Stop();
        totalClip = Animation.GetClipCount();
    }

    void OnTriggerEnter2D(Collider2D collisionInfo)
    {
        playRandomAnim();
    }

    void OnTriggerExit2D(Collider2D collisionInfo)
    {
        // A name that matches no cube is ignored by DestroyCubeByName, but
        // CheckForDecreaseDifficulty still counts it as a miss.
        if (!IsTreeObject)
        {
            LoaderGameManager.GetInstance().DestroyCubeByName(collisionInfo.name);
            LoaderGameManager.GetInstance().CheckForDecreaseDifficulty();
        }

    }

    /// <summary>
    /// The 3D trigger callback only logs a warning.
    /// </summary>
    void OnTriggerEnter()
    {
        Debug.LogWarning("Collision detected with a trigger object");
    }

    void playRandomAnim()
    {
        // While a clip plays, further triggers are ignored, so no extra leaves spawn.
        if (Animation.isPlaying)
        {
            return;
        }
        int randAnimId = UnityEngine.Random.Range(0, totalClip);
        Animation.Play(getClipByIndex(randAnimId).name, PlayMode.StopAll);
        if (IsTreeObject)
        {
            CreateLeafFall(1, 5);
        }
    }

    void CreateLeafFall(int min, int max)
    {
        for (int i = 1;i <= UnityEngine.Random.Range(min,max+1); i++ )
        {
            // Each leaf plays its own sound, with ids 3047 to 3050.
            int soundId = UnityEngine.Random.Range(3047, 3051);
            AudioManager.inst.PlaySound(soundId, 0f);
            Transform leafClone = Instantiate(LeafPrefab);
            leafClone.transform.SetParent(transform);
            float randomScaleUniform = UnityEngine.Random.Range(0.3f, 0.5f);
            int randomSide = UnityEngine.Random.Range(0, 2);
            // The ±1 side mirrors the leaf horizontally; mirrored leaves tilt 15 to 44 degrees and
            // the others tilt between -15 and -45.
            randomSide = randomSide == 0 ? 1 : -1;
            leafClone.transform.localScale = new Vector3(randomSide * randomScaleUniform, randomScaleUniform, 1);
            leafClone.transform.localEulerAngles = new Vector3(0, 0, randomSide == -1 ? UnityEngine.Random.Range(15,45) : UnityEngine.Random.Range(-15,-45));
            Bounds b = this.GetComponent<BoxCollider2D>().bounds;
            // Leaves appear at a random point inside this object's BoxCollider2D bounds, at a
            // whole z between -25 and -19.
            leafClone.transform.position = new Vector3(UnityEngine.Random.Range(b.min.x, b.max.x),UnityEngine.Random.Range(b.min.y,b.max.y),UnityEngine.Random.Range(-18,-25));
        }
    }

    /// <summary>
    /// Indexes clips in the Animation's enumeration order and returns null past the end, which the
    /// caller's 0 to totalClip-1 index never reaches.
    /// </summary>
    AnimationClip getClipByIndex(int index)
    {
        int i = 0;
        foreach(AnimationState aniClip in Animation)
        {
            if (i == index)
            {
                return aniClip.clip;
            }
            i++;
        }
        return null;
    }
}
