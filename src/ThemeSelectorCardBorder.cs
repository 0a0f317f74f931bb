/*
 * Switches a card border between a faded look and its normal look. Awake stores each part's
 * renderer color. Fade stops the animators and applies one shared gray, while Restore brings back
 * the stored colors and re-enables the animators.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ThemeSelectorCardBorder : MonoBehaviour {
    [System.Serializable]
    public class BorderPart {
        public SpriteRenderer _renderer;
        public Animator _animator;
        [HideInInspector]
        public Color _color;
        [HideInInspector]
        public bool _hasColorStored;
    }
    
    public BorderPart[] _parts;
    /// <summary>
    /// The faded color is a mid gray (about 0.38 per channel) at about 53% opacity.
    /// </summary>
    public Color _fadedColor = new Color(98f / 255f, 98f / 255f, 98f / 255f, 136f / 255f);
    
    void Awake() {
        foreach (BorderPart part in _parts) {
            if (part._renderer != null) {
                part._color = part._renderer.color;
                part._hasColorStored = true;
            }
        }
    }
    
    public void Fade() {
        foreach (BorderPart part in _parts) {
            if (part._animator != null) {
                part._animator.enabled = false;
            }
            if (part._renderer != null) {
                part._renderer.color = _fadedColor;
            }
        }
    }
    
    public void Restore() {
        foreach (BorderPart part in _parts) {
            // A part whose color was never stored keeps its current color, so calling Restore
            // before Awake leaves its renderer unchanged.
            if (part._renderer != null && part._hasColorStored) {
                part._renderer.color = part._color;
            }
            if (part._animator != null) {
                part._animator.enabled = true;
            }
        }
    }
}
