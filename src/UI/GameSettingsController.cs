/*
 * Pauses, resumes and toggles the game clock through Time.timeScale, and leaves for the main menu
 * by the first route that is available. PauseGame records the scale in force before zeroing it, so
 * ResumeGame can restore it. When time-scale management is switched off, every pause method
 * returns at once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI
{
    public class GameSettingsController : MonoBehaviour
    {
        [Header("Scene Navigation")]
        [SerializeField]
        private string _mainMenuSceneName = "MainMenu";

        [Header("Time Scale")]
        [SerializeField]
        private bool _manageTimeScale = true;

        /// <summary>
        /// Scale that ResumeGame restores. PauseGame never stores zero here, so resuming after two
        /// pauses in a row still restarts time at 1.
        /// </summary>
        private float _savedTimeScale = 1f;

        private void Start()
        {
            if (_manageTimeScale)
            {
                _savedTimeScale = 1f;
                Time.timeScale = 1f;
            }
        }

        public void PauseGame()
        {
            if (!_manageTimeScale)
            {
                return;
            }

            _savedTimeScale = Time.timeScale > 0f ? Time.timeScale : 1f;
            Time.timeScale = 0f;
        }

        public void ResumeGame()
        {
            if (!_manageTimeScale)
            {
                return;
            }

            Time.timeScale = _savedTimeScale;
        }

        public void TogglePause()
        {
            if (!_manageTimeScale)
            {
                return;
            }

            // Approximately treats any scale within float tolerance of zero as paused.
            if (Mathf.Approximately(Time.timeScale, 0f))
            {
                ResumeGame();
            }
            else
            {
                PauseGame();
            }
        }

        public void ReturnToMainMenu()
        {
            // Resets to normal speed first, because Time.timeScale is global and a paused value
            // would otherwise carry into the menu scene.
            if (_manageTimeScale)
            {
                Time.timeScale = 1f;
            }

            // Order of preference is the unified UI controller, then the scene loader, then a
            // direct SceneManager load by scene name.
            if (UnifiedUIController.Instance != null)
            {
                UnifiedUIController.Instance.GoToMainMenu();
                return;
            }

            if (Core.SceneLoader.Instance != null)
            {
                Core.SceneLoader.Instance.LoadScene(_mainMenuSceneName);
                return;
            }

            SceneManager.LoadScene(_mainMenuSceneName);
        }
    }
}
