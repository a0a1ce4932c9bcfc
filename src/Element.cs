/*
 * Drives a UI element's show, hide and destroy animations through either a Mecanim Animator or a
 * legacy Animation, found on the object itself or on a child named Anim. Start finds the component
 * and, for Mecanim, copies SkipInit and SkipDestroy into Animator parameters. Initialize moves the
 * element to its shown state, and Destroy raises the Destroyed parameter.
 */
using UnityEngine;

public class Element : MonoBehaviour
{
    [SerializeField]
    protected bool useLegacy = false;
    public bool SkipInit = false;
    public bool SkipDestroy = false;
    public Animator anim;
    protected Animation legacyAnim;

    public virtual void Start()
    {
        if (!useLegacy)
        {
            // get animator in child
            anim = transform.GetComponent<Animator>();
            if (anim == null)
            {
                Transform _anim = transform.Find("Anim");
                if (_anim != null)
                    anim = _anim.GetComponent<Animator>();
            }

            // Parameters are set only while the Animator's object is active in the hierarchy;
            // otherwise SkipInit does not initialize here.
            if (anim != null && anim.gameObject.activeInHierarchy)
            {
                anim.SetBool("SkipInit", SkipInit);
                anim.SetBool("SkipDestroy", SkipDestroy);

                if (SkipInit)
                    Initialize();
            }
        }
        else
        {
            // get animator in child
            legacyAnim = transform.GetComponent<Animation>();
            if (legacyAnim == null)
            {
                Transform _anim = transform.Find("Anim");
                if (_anim != null)
                    legacyAnim = _anim.GetComponent<Animation>();
            }

            if (legacyAnim == null)
                Debug.LogWarning(name + " Animator not found");

            // Without SkipInit the legacy element starts on button_hide, and a later Initialize
            // switches it to button_idle.
            if (SkipInit)
                Initialize();
            else if (legacyAnim != null)
                legacyAnim.Play("button_hide");
        }
    }

    public virtual void Initialize()
    {
        if (!useLegacy)
        {
            if (anim == null || !anim.gameObject.activeInHierarchy)
                return;

            anim.SetBool("Initialized", true);
            anim.SetBool("Show", true);
        }
        else
        {
            if (legacyAnim == null)
                return;
            legacyAnim.Play("button_idle");
        }
    }

    /// <summary>
    /// Destroy the element with destroy animation
    /// </summary>
    public void Destroy()
    {
        // Acts only through anim; when no Animator was found or assigned, the call has no effect.
        if (anim == null)
            return;

        anim.SetBool("Destroyed", true);
    }
}
