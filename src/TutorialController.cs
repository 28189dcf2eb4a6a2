/*
 * Drives a paged tutorial panel from the page list in TutorialConfig. Each time the panel is
 * enabled it restarts at page 0. Next and Prev move one page at a time through ShowPage, which
 * sets the localization keys, the page counter and which buttons are shown. Close and Skip both
 * record completion in SaveManager's gameplay data, raise TutorialCompletedEvent and hide the
 * panel without destroying it. Once completion is saved, later showings keep Skip visible on every
 * page.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UI.Localization;
using Core.Data;

/// <summary>
/// Basit ve sağlam tutorial controller.
/// ScriptableObject tabanlı konfigürasyon: `TutorialConfig`.
/// </summary>
public class TutorialController : MonoBehaviour
{
    [SerializeField] private TutorialConfig _config;
    [SerializeField] private LocalizedText _titleText;
    [SerializeField] private LocalizedText _contentText;
    [SerializeField] private Button _skipButton;
    [SerializeField] private Button _nextButton;
    [SerializeField] private Button _prevButton;
    [SerializeField] private Button _closeButton;
    [SerializeField] private TextMeshProUGUI _pageCounterText;

    private int _currentPage = 0;
    /// <summary>
    /// Starting at -1 means the first click is never throttled, because unscaledTime minus -1 is
    /// always at least 1 second.
    /// </summary>
    private float _lastNavTime = -1f;

    private void Awake()
    {
        // Listeners are added in Awake and removed in OnDestroy, so hiding and re-showing the
        // panel with SetActive never registers them twice.
        if (_nextButton) _nextButton.onClick.AddListener(NextPage);
        if (_prevButton) _prevButton.onClick.AddListener(PrevPage);
    if (_closeButton) _closeButton.onClick.AddListener(CloseTutorial);
        if (_skipButton) _skipButton.onClick.AddListener(SkipTutorial);
    }

    private void OnDestroy()
    {
        if (_nextButton) _nextButton.onClick.RemoveListener(NextPage);
        if (_prevButton) _prevButton.onClick.RemoveListener(PrevPage);
    if (_closeButton) _closeButton.onClick.RemoveListener(CloseTutorial);
        if (_skipButton) _skipButton.onClick.RemoveListener(SkipTutorial);
    }

    private void OnEnable()
    {
        // Runs on every re-activation, so a reopened tutorial always starts on its first page.
        _currentPage = 0;
        ShowPage(0);
    }

    public void ShowPage(int index)
    {
        // With no config or an empty page list the method returns before touching any UI, leaving
        // buttons and texts in their previous state.
        if (_config == null || _config.pages == null || _config.pages.Count == 0) return;
        // Out-of-range indices are clamped. With 5 pages, ShowPage(7) shows index 4 and
        // ShowPage(-2) shows index 0.
        index = Mathf.Clamp(index, 0, _config.pages.Count - 1);
        _currentPage = index;
        var p = _config.pages[index];

        if (_titleText != null) _titleText.LocalizationKey = p.titleKey;
        if (_contentText != null) _contentText.LocalizationKey = p.contentKey;

        // The counter is 1-based: index 2 of 5 pages displays "3/5".
        if (_pageCounterText != null) _pageCounterText.text = $"{index + 1}/{_config.pages.Count}";

        // Ensure text components don't block UI raycasts so buttons below always get clicked.
        try
        {
            if (_pageCounterText != null) _pageCounterText.raycastTarget = false;
            if (_contentText != null)
            {
                var tmpContent = _contentText.GetComponent<TextMeshProUGUI>();
                if (tmpContent != null) tmpContent.raycastTarget = false;
            }
        }
        catch { }

        // Next and Close are mutually exclusive, so the last page offers Close in place of Next.
        bool isLast = index == _config.pages.Count - 1;

        // Prev stays visible on the first page but is disabled, unlike Next, which is hidden.
        if (_prevButton != null) _prevButton.interactable = index > 0;
        if (_nextButton != null) _nextButton.gameObject.SetActive(!isLast);
        if (_closeButton != null) _closeButton.gameObject.SetActive(isLast);
        if (_skipButton != null)
        {
            // If the player has already completed the tutorial once, always show Skip.
            bool completed = false;
            // Any exception while reading the save data counts as not completed.
            try
            {
                completed = (SaveManager.Instance != null && SaveManager.Instance.Data != null && SaveManager.Instance.Data.Gameplay != null && SaveManager.Instance.Data.Gameplay.hasCompletedTutorial);
            }
            catch { completed = false; }

            if (completed)
            {
                _skipButton.gameObject.SetActive(true);
                EnsureButtonInteractable(_skipButton, true);
            }
            else
            {
                // For players who have not completed the tutorial, Skip is hidden and disabled on
                // the last page, where Close already gives the same result.
                _skipButton.gameObject.SetActive(!isLast);
                EnsureButtonInteractable(_skipButton, !isLast);
            }
        }
    }

    private void SetParentCanvasGroupInteractable(GameObject go, bool interactable)
    {
        if (go == null) return;
        // Only the nearest CanvasGroup up the hierarchy, which can be on go itself, is changed.
        var cg = go.GetComponentInParent<CanvasGroup>();
        if (cg != null) cg.interactable = interactable;
    }

    // Ensures a button is interactable, its target/image raycasts enabled, and a parent CanvasGroup doesn't block input.
    private void EnsureButtonInteractable(Button btn, bool interactable)
    {
        if (btn == null) return;
        btn.interactable = interactable;
        btn.enabled = interactable;

        var img = btn.GetComponent<Image>();
        if (img != null) img.raycastTarget = interactable;

        var target = btn.targetGraphic;
        if (target != null) target.raycastTarget = interactable;

        // Enabling also opens the nearest parent CanvasGroup; disabling leaves it, so the other
        // controls under that group stay usable.
        var parentCg = btn.gameObject.GetComponentInParent<CanvasGroup>();
        if (parentCg != null && interactable)
        {
            parentCg.interactable = interactable;
            parentCg.blocksRaycasts = interactable;
            if (interactable) parentCg.alpha = 1f;
        }

        // Diagnostics are logged on every call, so each ShowPage that has a skip button assigned
        // writes these lines.
        LogSkipDiagnostics(btn);
    }

    private void LogSkipDiagnostics(Button btn)
    {
        if (btn == null) return;
        Debug.Log($"[TutorialDebug] Skip button state: activeInHierarchy={btn.gameObject.activeInHierarchy}, interactable={btn.interactable}, enabled={btn.enabled}");
        var img = btn.GetComponent<Image>();
        Debug.Log("[TutorialDebug] Image.raycastTarget=" + (img != null ? img.raycastTarget.ToString() : "(no image)"));
        var parentCgs = btn.gameObject.GetComponentsInParent<CanvasGroup>();
        for (int i = 0; i < parentCgs.Length; i++)
        {
            Debug.Log($"[TutorialDebug] Parent CanvasGroup[{i}] name={parentCgs[i].gameObject.name} interactable={parentCgs[i].interactable} blocksRaycasts={parentCgs[i].blocksRaycasts} alpha={parentCgs[i].alpha}");
        }

        // Try to find active EventSystem and perform a UI raycast at the button center.
        var es = UnityEngine.EventSystems.EventSystem.current;
        if (es == null)
        {
            Debug.Log("[TutorialDebug] No EventSystem in scene!");
            return;
        }

        // This is the screen point at the centre of the button's rect. A null camera converts the
        // world point directly, as for an overlay canvas.
        var screenPos = RectTransformUtility.WorldToScreenPoint(null, btn.transform.TransformPoint(btn.GetComponent<RectTransform>().rect.center));
        var pointer = new UnityEngine.EventSystems.PointerEventData(es) { position = screenPos };
        var results = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();

        // find a GraphicRaycaster in parent canvases
        GraphicRaycaster raycaster = null;
        // Canvases come nearest first, so the raycaster of the innermost canvas that has one is
        // used.
        var canvases = btn.gameObject.GetComponentsInParent<Canvas>();
        foreach (var cvs in canvases)
        {
            var gr = cvs.GetComponent<GraphicRaycaster>();
            if (gr != null) { raycaster = gr; break; }
        }

        // The fallback takes the first GraphicRaycaster found anywhere, which may belong to a
        // different canvas than the button's.
        if (raycaster == null)
        {
            // fallback to any raycaster in scene
            raycaster = GameObject.FindFirstObjectByType<GraphicRaycaster>();
        }

        if (raycaster == null)
        {
            Debug.Log("[TutorialDebug] No GraphicRaycaster found in scene.");
            return;
        }

        // The hit list shows which graphics this raycaster finds at the button's centre, including
        // any that lie over the button.
        raycaster.Raycast(pointer, results);
        Debug.Log($"[TutorialDebug] Raycast hits count={results.Count} at position {screenPos}");
        foreach (var r in results)
        {
            Debug.Log($"[TutorialDebug] Hit: {r.gameObject.name} (module={r.module}, index={r.sortingLayer}, distance={r.distance})");
        }
    }

    public void NextPage()
    {
        if (_config == null || _config.pages == null) return;
        // Next and Prev share one timestamp, so any two clicks within 0.15 s of each other are
        // reduced to one. Unscaled time keeps the throttle working while timeScale is 0.
        if (Time.unscaledTime - _lastNavTime < 0.15f) return;
        _lastNavTime = Time.unscaledTime;
        int count = _config.pages.Count;
        int next = _currentPage + 1;
        // On the last page Next does nothing, but the throttle timestamp has already been updated.
        if (next >= count) return; // not applicable for final pages
        _currentPage = next;
        ShowPage(_currentPage);
    }

    public void PrevPage()
    {
        if (_config == null || _config.pages == null) return;
        if (Time.unscaledTime - _lastNavTime < 0.15f) return;
        _lastNavTime = Time.unscaledTime;
        int prev = _currentPage - 1;
        // On the first page Prev does nothing, but it still restarts the 0.15 s throttle window.
        if (prev < 0) return;
    _currentPage = prev;
    ShowPage(_currentPage);
    }

    // Called by close button
    public void CloseTutorial()
    {
        // If SaveManager or its data is missing, saving is skipped, and any exception is
        // swallowed. The event is still raised and the panel still hides, but completion is not
        // persisted.
        try
        {
            if (SaveManager.Instance != null && SaveManager.Instance.Data != null && SaveManager.Instance.Data.Gameplay != null)
            {
                SaveManager.Instance.Data.Gameplay.hasCompletedTutorial = true;
                SaveManager.Instance.SaveGameplay();
            }
        }
        catch (System.Exception) {}

        // Raise event so other systems can react
        try { Core.Events.EventBus<Core.Events.TutorialCompletedEvent>.Raise(new Core.Events.TutorialCompletedEvent()); } catch (System.Exception) { }

        // Hide the whole tutorial panel — prefer not to destroy it so we can reuse it later.
        gameObject.SetActive(false);
    }

    // Called by skip button – close now; mark tutorial as handled to avoid reappearing
    public void SkipTutorial()
    {
        // Skipping counts as completing: the flag is saved, so Skip stays visible on every page
        // the next time the tutorial is shown.
        CloseTutorial();
    }
}
