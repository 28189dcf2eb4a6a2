using UnityEngine;
using UnityEngine.UI;
using Core.Localization;
using Core.Events;

namespace Examples
{
    /// <summary>
    /// Example script showing how to add a language switcher to your UI.
    /// Attach this to a GameObject with buttons for English and Russian.
    /// </summary>
    public class LanguageSwitcherExample : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private Button _englishButton;
        [SerializeField] private Button _russianButton;
        
        [Header("Optional: Highlight Current Language")]
        [SerializeField] private Color _selectedColor = Color.green;
        [SerializeField] private Color _normalColor = Color.white;

        /// <summary>
        /// The highlight is drawn once here for the language already active. Later changes come
        /// only through LanguageChangedEvent.
        /// </summary>
        private void Start()
        {
            if (_englishButton != null)
            {
                _englishButton.onClick.AddListener(() => SwitchToLanguage(Language.English));
            }

            if (_russianButton != null)
            {
                _russianButton.onClick.AddListener(() => SwitchToLanguage(Language.Russian));
            }

            UpdateButtonHighlight();
        }

        /// <summary>
        /// Bound only while enabled, so a disabled switcher receives no language events.
        /// </summary>
        private void OnEnable()
        {
            EventBus<LanguageChangedEvent>.Bind(OnLanguageChanged);
        }

        private void OnDisable()
        {
            EventBus<LanguageChangedEvent>.Unbind(OnLanguageChanged);
        }

        /// <summary>
        /// The highlight is not touched here. It is redrawn only from OnLanguageChanged or Start.
        /// </summary>
        private void SwitchToLanguage(Language language)
        {
            if (LocalizationManager.Instance == null)
            {
                Debug.LogError("[LanguageSwitcher] LocalizationManager not found!");
                return;
            }

            LocalizationManager.Instance.SwitchLanguage(language);
            Debug.Log($"[LanguageSwitcher] Switched to {language}");
        }

        private void OnLanguageChanged(LanguageChangedEvent evt)
        {
            UpdateButtonHighlight();
        }

        /// <summary>
        /// Only ColorBlock.normalColor changes; the highlighted and pressed colours keep their
        /// inspector values. ColorBlock is a struct, so it is copied, edited and assigned back, or
        /// the edit would be lost.
        /// </summary>
        private void UpdateButtonHighlight()
        {
            // With no LocalizationManager, both buttons keep their inspector colours.
            if (LocalizationManager.Instance == null) return;

            var currentLang = LocalizationManager.Instance.CurrentLanguage;

            if (_englishButton != null)
            {
                var colors = _englishButton.colors;
                colors.normalColor = currentLang == Language.English ? _selectedColor : _normalColor;
                _englishButton.colors = colors;
            }

            if (_russianButton != null)
            {
                var colors = _russianButton.colors;
                colors.normalColor = currentLang == Language.Russian ? _selectedColor : _normalColor;
                _russianButton.colors = colors;
            }
        }
    }
}

/* SETUP INSTRUCTIONS:

SIMPLE VERSION (no highlighting):
1. Create 2 Buttons in your UI
2. Add this component to any GameObject
3. Assign EN and RU buttons
4. Done! Clicking buttons will switch language

WITH HIGHLIGHTING:
1. Same as above
2. Set _selectedColor and _normalColor
3. The button for current language will be highlighted

*/
