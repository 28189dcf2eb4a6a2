using Core.Events;
using Core.Localization;
using TMPro;
using UnityEngine;

namespace UI.Localization
{
    /// <summary>
    /// Shows the text of a localization key in the TextMeshProUGUI beside it and redraws when the
    /// language changes. Without a LocalizationManager, or for an unknown key, the key is shown.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizedText : MonoBehaviour
    {
        [SerializeField] private string _key;

        private TextMeshProUGUI _text;
        private IEventBinding<LanguageChangedEvent> _languageBinding;

        public string LocalizationKey
        {
            get => _key;
            set
            {
                _key = value;
                Refresh();
            }
        }

        private void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
        }

        private void OnEnable()
        {
            _languageBinding = EventBus<LanguageChangedEvent>.Bind(OnLanguageChanged);
            Refresh();
        }

        private void OnDisable()
        {
            _languageBinding?.Unbind();
            _languageBinding = null;
        }

        private void OnLanguageChanged(LanguageChangedEvent evt)
        {
            Refresh();
        }

        private void Refresh()
        {
            // The setter may run before Awake, on an inactive object.
            if (_text == null) _text = GetComponent<TextMeshProUGUI>();
            if (_text == null) return;

            // With no key the text set in the scene is left as it is.
            if (string.IsNullOrEmpty(_key)) return;

            _text.text = LocalizationManager.Instance != null
                ? LocalizationManager.Instance.GetText(_key)
                : _key;
        }
    }
}
