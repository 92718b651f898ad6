/*
 * Base for UI fades. It caches the child widgets, the alpha of the first widget and the local
 * position once, then derives alpha or position from a progress value between those initial values
 * and a target. Subclasses choose the fade settings for each direction and call UpdateFadingType.
 */
using UnityEngine;

public abstract class UIBaseFading : MonoBehaviour
{
    protected bool initialized = false;
    protected UIWidget[] widgets;
    protected float initAlpha;
    protected Vector3 initPos;

    public abstract void UpdateFading(bool fadingIn, float t);

    void OnEnable()
    {
        if (!initialized) {
            Init();
        }
    }

    public virtual void FinishedFadingIn()
    {
        // if the object has a button, restore its alpha
        UIButton button = GetComponent<UIButton>();
        if (button != null) {
            // Only the alpha of the button's default color is forced to 1; its RGB values are
            // kept.
            button.defaultColor = new Color(button.defaultColor.r, button.defaultColor.g, button.defaultColor.b, 1);
        }

        // restore widgets alpha
        foreach (UIWidget w in widgets) {
            // Alpha is restored to 1 rather than to initAlpha.
            w.alpha = 1;
        }

        // restore transform
        transform.localPosition = initPos;
    }

    protected virtual void Init()
    {
        if (initialized) return;        
        
        // Remember the UI elements in this container.
        widgets = GetComponentsInChildren<UIWidget>();

        // Remember current alpha values
        initPos = transform.localPosition;

        if (widgets.Length > 0) {
            // Only the first widget's alpha is used as the start value, and it is applied to every
            // widget during the fade.
            initAlpha = widgets[0].alpha;
        } else {
            initAlpha = 1.0f;
        }

        initialized = true;
    }

    protected void UpdateFadingType(float t, FadingType type, float targetAlpha, Vector3 offset)
    {
        if (!initialized) Init();

        switch (type) {
            case FadingType.None:
                break;

            case FadingType.Alpha:
                UpdateAlphaFading(t, targetAlpha);
                break;

            case FadingType.Offset:
                UpdateOffsetFading(t, offset);
                break;

            case FadingType.QuadraticOffset:
                UpdateQuadraticOffsetFading(t, offset);
                break;

            default:
                DebugUtils.Assert(false, "Invalid or unknown fading type: " + type);
                break;
        }
    }

    protected void UpdateAlphaFading(float t, float targetAlpha)
    {
        if (!initialized) Init();

        // Apply alpha to the UI elements.
        float alpha = Mathf.Lerp(initAlpha, targetAlpha, t);
        foreach (UIWidget w in widgets) {
            w.alpha = alpha;
        }
    }
    
    protected void UpdateOffsetFading(float t, Vector3 offset)
    {
        // This uses initPos without initializing, so Init must already have run.
        transform.localPosition = initPos + (t * offset);
    }

    protected void UpdateQuadraticOffsetFading(float t, Vector3 offset)
    {
        // Squaring the progress gives an ease-in, so at t=0.5 only a quarter of the offset is
        // applied.
        t *= t;
        transform.localPosition = initPos + (t * offset);
    }
}
