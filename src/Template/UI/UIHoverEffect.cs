using UnityEngine;
using UnityEngine.UI;

namespace Template.UI
{
    /**
     * UIHoverEffect
     * 
     * Simple visual feedback component for hover events.
     * 
     * Usage:
     * - Attach this component to UI elements (Button, Toggle, etc.) that have an Image component
     * - The component will automatically find the Image component on the same GameObject
     * 
     * Features:
     * - Changes Image color on hover
     * - Supports manual state control via SetHoverState() and SetNormalState() methods
     */
    public class UIHoverEffect : MonoBehaviour
    {
        /// <summary>
        /// If left empty, Awake falls back to the Image on this same GameObject.
        /// </summary>
        [Header("Target")]
        [SerializeField]
        [Tooltip("The Image component whose color will change on hover")]
        private Image _targetImage;

        [Header("Colors")]
        [SerializeField]
        [Tooltip("Color when pointer is not over the element")]
        private Color _normalColor = new Color(1f, 1f, 1f, 0.1f);

        [SerializeField]
        [Tooltip("Color when pointer is over the element")]
        private Color _hoverColor = new Color(1f, 1f, 1f, 0.3f);

        private void Awake()
        {
            // With no Image here either, the target stays null and both state setters do nothing.
            if (_targetImage == null)
            {
                _targetImage = GetComponent<Image>();
            }
            
            // Start in the normal state so the element shows the dim colour (alpha 0.1) before any
            // hover; hover raises it to alpha 0.3.
            SetNormalState();
        }

        /// <summary>
        /// Sets the hover visual state (highlighted background)
        /// </summary>
        public void SetHoverState()
        {
            if (_targetImage != null)
            {
                _targetImage.color = _hoverColor;
            }
        }

        /// <summary>
        /// Sets the normal visual state (transparent background)
        /// </summary>
        public void SetNormalState()
        {
            if (_targetImage != null)
            {
                _targetImage.color = _normalColor;
            }
        }
    }
}
