/*
 * Pages through tutorial entries from a TutorialConfig, passing each page's title and content keys
 * to localized text components and showing only the navigation buttons that apply. OnEnable
 * restarts at the first page and subscribes the Next, Prev, Close and Skip buttons; OnDisable
 * removes the same listeners. ShowPage clamps the index, keeps _currentPage in step, and sets
 * button visibility from the page position and the saved tutorial-completion flag. Closing or
 * skipping sets that flag, saves gameplay data, raises TutorialCompletedEvent and deactivates the
 * object, which in turn runs OnDisable.
 */
using System.Collections.Generic;
using Core;
using Core.Data;
using Core.Events;
using TMPro;
using UI.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Controls the tutorial overlay, supporting paging and closing.
    /// </summary>
    public class TutorialController : MonoBehaviour
    {
        /// <summary>
        /// Source of the page list; when it is null or empty, ShowPage only logs a warning and
        /// leaves the UI unchanged.
        /// </summary>
        [SerializeField]
        private TutorialConfig _config;

        [Header("UI")]
        [SerializeField]
        private LocalizedText _titleText;

        [SerializeField]
        private LocalizedText _contentText;

        [SerializeField]
        private Button _nextButton;

        [SerializeField]
        private Button _prevButton;

        [SerializeField]
        private Button _closeButton;

        [SerializeField]
        private Button _skipButton;

        [SerializeField]
        private TextMeshProUGUI _pageCounterText; // Reused for page indicator display.

        private int _currentPage;
        /// <summary>
        /// Unscaled time of the last accepted Next or Prev press; starting at -1 lets the first
        /// press through, since even at time 0.05 the gap is 1.05 seconds.
        /// </summary>
        private float _lastNavTime = -1f;

        private void OnEnable()
        {
            _currentPage = 0;
            // ShowPage runs before the listeners are attached, so the first page and the button
            // states are already in place when the overlay appears.
            ShowPage(0);

            if (_nextButton != null)
            {
                _nextButton.onClick.AddListener(NextPage);
            }

            if (_prevButton != null)
            {
                _prevButton.onClick.AddListener(PrevPage);
            }

            if (_closeButton != null)
            {
                _closeButton.onClick.AddListener(CloseTutorial);
            }

            if (_skipButton != null)
            {
                _skipButton.onClick.AddListener(SkipTutorial);
            }
        }

        private void OnDisable()
        {
            if (_nextButton != null)
            {
                _nextButton.onClick.RemoveListener(NextPage);
            }

            if (_prevButton != null)
            {
                _prevButton.onClick.RemoveListener(PrevPage);
            }

            if (_closeButton != null)
            {
                _closeButton.onClick.RemoveListener(CloseTutorial);
            }

            if (_skipButton != null)
            {
                _skipButton.onClick.RemoveListener(SkipTutorial);
            }
        }

        private void ShowPage(int index)
        {
            if (_config == null || _config.pages == null || _config.pages.Count == 0)
            {
                Debug.LogWarning("TutorialController: No tutorial pages configured.");
                return;
            }

            // With 3 pages, an index of 5 becomes 2 and an index of -1 becomes 0.
            index = Mathf.Clamp(index, 0, _config.pages.Count - 1);
            _currentPage = index;

            TutorialConfig.TutorialPageData page = _config.pages[index];

            if (_titleText != null)
            {
                _titleText.LocalizationKey = page.titleKey;
            }

            if (_contentText != null)
            {
                _contentText.LocalizationKey = page.contentKey;
            }

            if (_pageCounterText != null)
            {
                // One-based display: index 0 of 3 pages shows 1/3.
                _pageCounterText.text = $"{index + 1}/{_config.pages.Count}";
            }

            // Ensure texts don't block raycasts
            try
            {
                if (_pageCounterText != null)
                    _pageCounterText.raycastTarget = false;
                if (_contentText != null)
                {
                    // Looks for the TextMeshProUGUI on the LocalizedText's own GameObject only; if
                    // none is there, nothing changes.
                    var tmp = _contentText.GetComponent<TextMeshProUGUI>();
                    if (tmp != null)
                        tmp.raycastTarget = false;
                }
            }
            catch { }

            // With a single page both flags are true, so Prev and Next hide and only Close shows.
            bool isFirstPage = index == 0;
            bool isLastPage = index == _config.pages.Count - 1;

            if (_prevButton != null)
            {
                _prevButton.gameObject.SetActive(!isFirstPage);
            }

            if (_nextButton != null)
            {
                _nextButton.gameObject.SetActive(!isLastPage);
            }

            if (_closeButton != null)
            {
                _closeButton.gameObject.SetActive(isLastPage);
            }

            // Skip button lifecycle: show on intermediate pages, hide on last page; respect previous completion
            if (_skipButton != null)
            {
                bool priorComplete = false;
                try
                {
                    // Any exception while reading the save data chain leaves priorComplete false.
                    priorComplete = SaveManager.Instance != null && SaveManager.Instance.Data != null && SaveManager.Instance.Data.Gameplay != null && SaveManager.Instance.Data.Gameplay.hasCompletedTutorial;
                }
                catch { priorComplete = false; }

                // Players who finished the tutorial before keep Skip visible and usable on every
                // page, the last one included; first-time players lose Skip on the last page,
                // where Close takes over.
                if (priorComplete)
                {
                    _skipButton.gameObject.SetActive(true);
                    EnsureButtonInteractable(_skipButton, true);
                }
                else
                {
                    _skipButton.gameObject.SetActive(!isLastPage);
                    EnsureButtonInteractable(_skipButton, !isLastPage);
                }
            }
        }

        /// <summary>
        /// Applies one interactable state to the button, its Image and its target graphic. Turning
        /// it on also opens the nearest parent CanvasGroup; turning it off leaves that group, so the
        /// other controls under it stay usable.
        /// </summary>
        private void EnsureButtonInteractable(Button btn, bool interactable)
        {
            if (btn == null) return;
            // Core control
            btn.interactable = interactable;
            // Turning off the Button component as well as interactable means the component stops
            // handling pointer events altogether.
            btn.enabled = interactable;

            // Ensure the visible image doesn't block raycasts
            var img = btn.GetComponent<Image>();
            if (img != null)
            {
                img.raycastTarget = interactable;
            }

            // Ensure targetGraphic doesn't block raycasts
            var target = btn.targetGraphic;
            if (target != null)
            {
                target.raycastTarget = interactable;
            }

            // Find parent CanvasGroup (if any) and open it when enabling
            var cg = btn.gameObject.GetComponentInParent<CanvasGroup>();
            if (cg != null && interactable)
            {
                cg.interactable = interactable;
                cg.blocksRaycasts = interactable;
                // Ensure it's visible when enabling the button
                if (interactable)
                {
                    cg.alpha = 1f;
                }
            }

            // Logs the resulting state after every call, whichever way interactable was set.
            LogSkipDiagnostics(btn);
        }

        /// <summary>
        /// Writes to the console the skip button's state, each parent CanvasGroup, and the hits of
        /// a UI raycast at the button's centre, showing what would receive a click there. Returns
        /// before the raycast when no EventSystem or GraphicRaycaster is found.
        /// </summary>
        private void LogSkipDiagnostics(Button btn)
        {
            if (btn == null) return;
            Debug.Log($"[TutorialDebug] (Core) Skip button state: activeInHierarchy={btn.gameObject.activeInHierarchy}, interactable={btn.interactable}, enabled={btn.enabled}");
            var img = btn.GetComponent<Image>();
            Debug.Log($"[TutorialDebug] (Core) Image.raycastTarget={(img != null ? img.raycastTarget.ToString() : "(no image)")}");

            var parents = btn.gameObject.GetComponentsInParent<CanvasGroup>();
            for (int i = 0; i < parents.Length; i++)
            {
                Debug.Log($"[TutorialDebug] (Core) Parent CanvasGroup[{i}] name={parents[i].gameObject.name} interactable={parents[i].interactable} blocksRaycasts={parents[i].blocksRaycasts} alpha={parents[i].alpha}");
            }

            var es = UnityEngine.EventSystems.EventSystem.current;
            if (es == null)
            {
                Debug.Log("[TutorialDebug] (Core) No EventSystem in scene!");
                return;
            }

            // Converts the rect centre to world space and then to screen space; the null camera
            // matches a Screen Space - Overlay canvas.
            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(null, btn.transform.TransformPoint(btn.GetComponent<RectTransform>().rect.center));
            var pointer = new UnityEngine.EventSystems.PointerEventData(es) { position = screenPos };
            var results = new List<UnityEngine.EventSystems.RaycastResult>();

            // Uses the raycaster on the nearest canvas up the hierarchy that has one, and falls
            // back to the first GraphicRaycaster found in the scene.
            GraphicRaycaster raycaster = null;
            var canvases = btn.gameObject.GetComponentsInParent<Canvas>();
            foreach (var c in canvases)
            {
                var gr = c.GetComponent<GraphicRaycaster>();
                if (gr != null)
                {
                    raycaster = gr;
                    break;
                }
            }
            if (raycaster == null)
                raycaster = UnityEngine.Object.FindFirstObjectByType<GraphicRaycaster>();

            if (raycaster == null)
            {
                Debug.Log("[TutorialDebug] (Core) No GraphicRaycaster found in scene.");
                return;
            }

            raycaster.Raycast(pointer, results);
            Debug.Log($"[TutorialDebug] (Core) Raycast hits count={results.Count} at position {screenPos}");
            foreach (var hit in results)
            {
                Debug.Log($"[TutorialDebug] (Core) Hit: {hit.gameObject.name} (module={hit.module}, index={hit.sortingLayer}, distance={hit.distance})");
            }
        }
        /// <summary>
        /// Sets only the interactable flag of the nearest CanvasGroup on or above go, leaving
        /// blocksRaycasts and alpha as they are.
        /// </summary>
        private void SetParentCanvasGroupInteractable(GameObject go, bool interactable)
        {
            if (go == null) return;
            var cg = go.GetComponentInParent<CanvasGroup>();
            if (cg != null)
            {
                cg.interactable = interactable;
            }
        }

        public void NextPage()
        {
            if (_config == null || _config.pages == null)
            {
                return;
            }

            // Ignores a press that comes within 0.15 seconds of the last accepted one; a rejected
            // press does not reset the timer. Unscaled time keeps this working while
            // Time.timeScale is 0.
            if (Time.unscaledTime - _lastNavTime < 0.15f) return;
            _lastNavTime = Time.unscaledTime;

            // On the last page, next equals the current index and ShowPage redraws the same page.
            // With an empty list this gives -1 and ShowPage only warns.
            int next = Mathf.Min(_currentPage + 1, _config.pages.Count - 1);
            ShowPage(next);
        }

        public void PrevPage()
        {
            if (_config == null || _config.pages == null)
            {
                return;
            }

            if (Time.unscaledTime - _lastNavTime < 0.15f) return;
            _lastNavTime = Time.unscaledTime;

            // On page 0 this stays 0 and the same page is redrawn.
            int prev = Mathf.Max(_currentPage - 1, 0);
            ShowPage(prev);
        }

        public void CloseTutorial()
        {
            // Mark tutorial complete in save data and hide overlay
            try
            {
                // Any exception from the save chain is swallowed, so the event and the
                // deactivation below still run.
                if (SaveManager.Instance != null && SaveManager.Instance.Data != null && SaveManager.Instance.Data.Gameplay != null)
                {
                    SaveManager.Instance.Data.Gameplay.hasCompletedTutorial = true;
                    SaveManager.Instance.SaveGameplay();
                }
            }
            catch { }

            // Notify listeners that the tutorial has been completed so other systems can show related prompts
            EventBus<TutorialCompletedEvent>.Raise(new TutorialCompletedEvent());

            // Deactivation runs OnDisable, which removes the button listeners; the next activation
            // starts again from page 0.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Skip and Close share one path, so skipping also records the tutorial as completed and
        /// raises the completion event.
        /// </summary>
        public void SkipTutorial()
        {
            CloseTutorial();
        }
    }
}
