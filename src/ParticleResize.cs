/*
 * Scales a particle system's start size, start speed and gravity by the absolute x of its world
 * scale, using the values read at Start as the base. It rescales once at Start, again every second
 * through LateResize, and every frame when RepeatScaleUpdate is set. It can also start playback,
 * destroy the object once no particles remain, swap the renderer texture and set start colours on
 * two other systems.
 */
using UnityEngine;
using System.Collections;

public class ParticleResize : MonoBehaviour {
    public Texture[] ParticleTextures;

    public Color[] CubeExplodeColors;
    public Color[] CubeCollectedColors;

    public bool AutoDestroy;
	public bool RepeatScaleUpdate = false;

    public bool ForcePlayOnAwake = true;

    float startSize;
    float startSpeed;
    float gravityModifier;

    ParticleSystem ps;

    public ParticleSystem mainPs;
    public ParticleSystem subPs;

    void Start() {
        ps = base.gameObject.GetComponent<ParticleSystem>();

        // The base values are read only once, so every rescale multiplies these originals rather
        // than already scaled values.
        startSize = ps.startSize;
        startSpeed = ps.startSpeed;
        gravityModifier = ps.gravityModifier;

        // For example, a start size of 10 with a lossyScale.x of -0.5 becomes 5; the absolute
        // value keeps mirrored objects from getting negative sizes.
        ps.startSize = startSize * Mathf.Abs(base.gameObject.transform.lossyScale.x);
        ps.startSpeed = startSpeed * Mathf.Abs(base.gameObject.transform.lossyScale.x);
        ps.gravityModifier = gravityModifier * Mathf.Abs(base.gameObject.transform.lossyScale.x);

        if (!ps.playOnAwake && ForcePlayOnAwake) {
            ps.Play();
        }

        if (AutoDestroy) {
            StartCoroutine(AutoDestroyCoroutine());
        }

        // LateResize re-invokes itself, so this starts a rescale every second that runs as long as
        // the component exists.
        Invoke("LateResize", 1f);
    }

    void LateResize() {
        ps.startSize = startSize * Mathf.Abs(base.gameObject.transform.lossyScale.x);
        ps.startSpeed = startSpeed * Mathf.Abs(base.gameObject.transform.lossyScale.x);
        ps.gravityModifier = gravityModifier * Mathf.Abs(base.gameObject.transform.lossyScale.x);

        Invoke("LateResize", 1f);
    }

    void Update() {
		if (RepeatScaleUpdate) {
	        ps.startSize = startSize * Mathf.Abs(base.gameObject.transform.lossyScale.x);
	        ps.startSpeed = startSpeed * Mathf.Abs(base.gameObject.transform.lossyScale.x);
	        ps.gravityModifier = gravityModifier * Mathf.Abs(base.gameObject.transform.lossyScale.x);
		}
    }

    public void SwitchTexture(int index) {
        // Does nothing when no textures are assigned; otherwise index must be within
        // ParticleTextures.
        if (ParticleTextures.Length > 0) {
            GetComponent<Renderer>().material.mainTexture = ParticleTextures[index];
        }
    }

    /// <summary>
    /// target picks which systems change: 1 sets subPs from CubeExplodeColors, 2 also sets mainPs
    /// from CubeCollectedColors, and 0 or any other value does nothing. index must be valid for the
    /// arrays used.
    /// </summary>
    public void SwitchColor(int index, int target = 0)
    {
        // target : 0 - do nothing, 1 - subPS only, 2 - mainPS and subPS

        if (target == 0)
        {
            return;
        }
        else if (target == 1)
        {
            subPs.startColor = CubeExplodeColors[index];
        }
        else if (target == 2)
        {
            mainPs.startColor = CubeCollectedColors[index];
            subPs.startColor = CubeExplodeColors[index];
        }
    }

    IEnumerator AutoDestroyCoroutine() {
        // Checks each frame and destroys the object once the system has no live particles; the
        // loop ends when ps becomes null after destruction.
        while (ps) {
            if (!ps.IsAlive()) {
                Destroy(base.gameObject);
            }

            yield return null;
        }

        yield return null;
    }
}
