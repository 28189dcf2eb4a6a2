/*
 * End-screen button handlers. Both first release the gameplay lock on UnifiedUIController, then
 * either reload the active scene by name or ask the controller for the main menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement; // Необходимо для перезапуска сцены

namespace UI
{
    public class GameResultUI : MonoBehaviour
    {
        public void RestartGame()
        {
            // If no controller exists, the "?." calls skip the unlock silently.
            UnifiedUIController.Instance?.SetGameplayLock(false);
            UnifiedUIController.Instance?.ForceUnlockGameplay();

            // Перезагружаем текущую сцену
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        public void ReturnToMenu()
        {
            UnifiedUIController.Instance?.SetGameplayLock(false);
            UnifiedUIController.Instance?.ForceUnlockGameplay();

            // Вызываем переход в главное меню через ядро UnifiedUI
            if (UnifiedUIController.Instance != null)
            {
                UnifiedUIController.Instance.GoToMainMenu();
            }
            else
            {
                // With no controller, nothing happens except this warning, and the player stays on
                // the result screen.
                Debug.LogWarning("UnifiedUIController.Instance is null. Cannot go to main menu.");
            }
        }
    }
}
