/*
 * Wraps a tk2dTextMesh with text and colour setters that commit the mesh, plus an alpha fade. Fade
 * records the start and target alpha and a rate, and Update steps t from 0 to 1, lerping alpha
 * until it lands on the target and optionally destroying the object at that point. Init runs from
 * both Start and OnSpawned but reads the mesh only once.
 */
using UnityEngine;

public class Text : MonoBehaviour
{
    protected tk2dTextMesh mesh;
    protected bool initialized = false;
    private float startAlpha;
    private float targetAlpha;
    private float timeScale;
    /// <summary>
    /// A t of 1 means no fade is running; Fade resets it to 0.
    /// </summary>
    private float t = 1f;
    private bool destroyWhenReady = false;

    void Start()
    {
        Init();
    }

    void OnSpawned()
    {
        Init();
    }

    public virtual void Init()
    {
        if (!initialized)
        {
            mesh = GetComponent<tk2dTextMesh>();
            if (mesh == null)
                return;
            startAlpha = targetAlpha = mesh.color.a;
            initialized = true;
        }
    }

    public string text
    {
        get { return mesh.text; }
        set
        {
            mesh.text = value;
            mesh.Commit();
        }
    }

    public Color color
    {
        get { return mesh.color; }
        set
        {
            mesh.color = value;
            mesh.Commit();
        }
    }

    public bool isVisible
    {
        get { return targetAlpha > 0f; }
    }

    public virtual void FadeIn(float duration = 1f)
    {
        Fade(1f, duration);
    }

    public virtual void FadeOut(float duration = 1f)
    {
        Fade(0f, duration);
    }
    public virtual void FadeOutAndDestroy(float duration = 1f)
    {
        Fade(0f, duration);
        destroyWhenReady = true;
    }

    public virtual void Fade(float alpha, float duration = 1f)
    {
        t = 0f;
        startAlpha = mesh.color.a;
        targetAlpha = alpha;
        // Rate per second: a 0.5 s fade gives a timeScale of 2, so t reaches 1 after half a
        // second.
        timeScale = 1f / duration;
    }

    public virtual void Update()
    {
        if (t < 1f)
        {
            t += Time.deltaTime * timeScale;
            Color fadeColor = mesh.color;
            if (t < 1f)
            {
                fadeColor.a = Mathf.Lerp(startAlpha, targetAlpha, t);
            }
            else
            {
                t = 1f;
                fadeColor.a = targetAlpha;
                if (destroyWhenReady)
                {
                    Destroy(gameObject);
                    return;
                }
            }
            color = fadeColor;
        }
    }

    /// <summary>
    /// Use when speeding fade animation in speed up mode
    /// </summary>
    public void DoubleTime()
    {
        // Doubling the rate mid-fade halves the remaining time; the next Fade call resets it.
        timeScale *= 2f;
    }
}
