using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI
{
    /// <summary>
    /// One per scene: scene navigation, the settings panel, the HUD and the upgrade shop. While the
    /// shop is open IsGameplayBlocked is set and PlayerInputController ignores clicks.
    /// </summary>
    public class UnifiedUIController : MonoBehaviour
    {
        public static UnifiedUIController Instance { get; private set; }

        public static bool IsGameplayBlocked { get; private set; }

        private const string GameSceneName = "Game";
        private const string MainMenuSceneName = "MainMenu";

        [Header("Panels")]
        [SerializeField] private GameObject _hudPanel;
        [SerializeField] private GameObject _settingsPanel;

        [Header("Upgrade Shop")]
        [SerializeField] private UpgradeUIController _upgradeShop;

        private bool _isShopOpen;

        private void Awake()
        {
            Instance = this;
            // A new scene starts unlocked.
            IsGameplayBlocked = false;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public void SetGameplayLock(bool locked)
        {
            IsGameplayBlocked = locked;
            if (CursorController.Instance != null) CursorController.Instance.SetUiMode(locked);
        }

        /// <summary>
        /// Clears the lock whatever set it; the time scale is left as it is.
        /// </summary>
        public void ForceUnlockGameplay()
        {
            IsGameplayBlocked = false;
        }

        public void EnsureHUDActive()
        {
            if (_hudPanel != null) _hudPanel.SetActive(true);
        }

        public void StartGame()
        {
            ForceUnlockGameplay();
            LoadScene(GameSceneName);
        }

        public void GoToMainMenu()
        {
            ForceUnlockGameplay();
            // The menu must not open paused.
            Time.timeScale = 1f;
            LoadScene(MainMenuSceneName);
        }

        public void OpenSettings()
        {
            if (_settingsPanel != null) _settingsPanel.SetActive(true);
        }

        public void QuitGame()
        {
            Application.Quit();
        }

        public void OpenUpgradeShop()
        {
            if (_upgradeShop == null || _isShopOpen) return;
            _isShopOpen = true;

            SetGameplayLock(true);
            _upgradeShop.gameObject.SetActive(true);
            _upgradeShop.PrepareForEntrance();
            _upgradeShop.SetInteractable(true);
            _upgradeShop.PlayEntranceAnimation().Forget();

            // The mutation section unfolds only when something is on offer.
            var upgrades = Gameplay.Upgrades.UpgradeManager.Instance;
            if (upgrades != null && upgrades.GetActiveMutations().Length > 0)
            {
                _upgradeShop.PlayMutationEntranceAnimation().Forget();
            }
        }

        public void CloseUpgradeShop()
        {
            if (_upgradeShop == null) return;
            _isShopOpen = false;

            _upgradeShop.SetInteractable(false);
            _upgradeShop.gameObject.SetActive(false);
            SetGameplayLock(false);
        }

        private void LoadScene(string sceneName)
        {
            if (Core.SceneLoader.Instance != null)
            {
                Core.SceneLoader.Instance.LoadScene(sceneName);
                return;
            }

            SceneManager.LoadScene(sceneName);
        }
    }
}
