/*
 * Wires the main-menu UI Toolkit buttons to game start, settings and quit actions. OnEnable looks
 * the buttons up by element name in the UIDocument root and subscribes to them. OnDisable
 * unsubscribes the same handlers, and any button missing from the layout is skipped in both. Play
 * hides the menu root before handing off to the unified UI controller, the scene loader or a
 * direct scene load, in that order of preference.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UI
{
    [RequireComponent(typeof(UIDocument))]
    public class MainMenuController : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField]
        private UIDocument _uiDocument;

        [Header("Scene Navigation")]
        [SerializeField]
        private string _gameSceneName = "Game";

        private VisualElement _root;
        private Button _playButton;
        private Button _settingsButton;
        private Button _quitButton;

        /// <summary>
        /// Falls back to the sibling UIDocument when none is assigned in the inspector;
        /// RequireComponent guarantees that one exists.
        /// </summary>
        private void Awake()
        {
            if (_uiDocument == null)
            {
                _uiDocument = GetComponent<UIDocument>();
            }
        }

        /// <summary>
        /// Re-queries the root and the buttons and re-shows the menu on every enable, so a menu
        /// hidden by Play is visible again the next time the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            _root = _uiDocument.rootVisualElement;

            _playButton = _root.Q<Button>("PlayButton");
            _settingsButton = _root.Q<Button>("SettingsButton");
            // Accepts either QuitButton or ExitButton as the quit element name, and prefers
            // QuitButton when both exist.
            _quitButton = _root.Q<Button>("QuitButton") ?? _root.Q<Button>("ExitButton");

            if (_playButton != null)
            {
                _playButton.clicked += OnPlayClicked;
            }

            if (_settingsButton != null)
            {
                _settingsButton.clicked += OnSettingsClicked;
            }

            if (_quitButton != null)
            {
                _quitButton.clicked += OnQuitClicked;
            }

            SetMainMenuVisible(true);
        }

        private void OnDisable()
        {
            if (_playButton != null)
            {
                _playButton.clicked -= OnPlayClicked;
            }

            if (_settingsButton != null)
            {
                _settingsButton.clicked -= OnSettingsClicked;
            }

            if (_quitButton != null)
            {
                _quitButton.clicked -= OnQuitClicked;
            }
        }

        private void OnPlayClicked()
        {
            SetMainMenuVisible(false);

            if (UnifiedUIController.Instance != null)
            {
                UnifiedUIController.Instance.StartGame();
                return;
            }

            if (Core.SceneLoader.Instance != null)
            {
                Core.SceneLoader.Instance.LoadScene(_gameSceneName);
                return;
            }

            UnityEngine.SceneManagement.SceneManager.LoadScene(_gameSceneName);
        }

        /// <summary>
        /// Does nothing when no unified UI controller exists; unlike Play and Quit, this handler
        /// has no fallback.
        /// </summary>
        private void OnSettingsClicked()
        {
            if (UnifiedUIController.Instance != null)
            {
                UnifiedUIController.Instance.OpenSettings();
            }
        }

        private void OnQuitClicked()
        {
            if (UnifiedUIController.Instance != null)
            {
                UnifiedUIController.Instance.QuitGame();
                return;
            }

            Application.Quit();
        }

        /// <summary>
        /// Hides the root in three ways at once: display None removes it from layout, visible false
        /// stops it drawing, and PickingMode.Ignore keeps the root element itself from being picked
        /// by the pointer. Returns early if OnEnable has not yet set the root.
        /// </summary>
        private void SetMainMenuVisible(bool visible)
        {
            if (_root == null)
            {
                return;
            }

            if (visible)
            {
                _root.style.display = DisplayStyle.Flex;
                _root.visible = true;
                _root.pickingMode = PickingMode.Position;
            }
            else
            {
                _root.style.display = DisplayStyle.None;
                _root.visible = false;
                _root.pickingMode = PickingMode.Ignore;
            }
        }
    }
}
