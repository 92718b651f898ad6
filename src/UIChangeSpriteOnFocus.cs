/*
 * Swaps a sprite between a focused and an unfocused atlas name as the pointer hovers over it.
 * Enabling the component syncs the sprite to the current highlight, and disabling it restores the
 * unfocused sprite. Initialization is lazy, since OnEnable can run before Start.
 */
using UnityEngine;

public class UIChangeSpriteOnFocus : MonoBehaviour
{
    bool initialized = false;
    public string notFocusedSpriteName = string.Empty;
    public string focusedSpriteName = string.Empty;        
    UISprite sprite;

    void Start()
    {
        if (!initialized) {
            Init();
        }
    }

    void OnEnable()
    {
        OnHover(UICamera.IsHighlighted(gameObject));
    }

    void OnDisable()
    {
        ChangeSprite(false);
    }

    void Init()
    {
        sprite = GetComponent<UISprite>();
        DebugUtils.Assert(sprite != null, "Using the change sprite on focus with a widget with no sprite!");

        // Both sprite names must exist in the sprite's atlas, otherwise the assertion reports it.
        bool isInAtlas = sprite.atlas.GetSprite(notFocusedSpriteName) != null && sprite.atlas.GetSprite(focusedSpriteName) != null;
        DebugUtils.Assert(isInAtlas, "Focused or unfocused sprite names are not valid!");

        initialized = true;
    }

    public void FocusWidget(bool focus)
    {
        // Focus changes are ignored while the component is disabled.
        if (enabled) {

            if (!initialized) {
                Init();
            }

            ChangeSprite(focus);
        }
    }

    void ChangeSprite(bool focused)
    {
        sprite.spriteName = focused ? focusedSpriteName : notFocusedSpriteName;
    }

    void OnHover(bool isOver)
    {
        FocusWidget(isOver);
    }    
}
