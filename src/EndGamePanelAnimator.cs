/*
 * Plays an intro animation each time the end-game panel is enabled. The full-screen group fades
 * in, and then the center card scales up from zero with an overshoot. Both steps run in one
 * DOTween sequence on unscaled time. Input stays blocked until the sequence completes.
 */
using UnityEngine;
using DG.Tweening;

public class EndGamePanelAnimator : MonoBehaviour
{
    [SerializeField] private CanvasGroup _mainGroup; // Обложка на весь экран
    [SerializeField] private Transform _windowCard; // Плашка с текстом в центре

    [SerializeField] private float _duration = 0.6f;

    private Sequence _sequence;

    private void OnEnable()
    {
        if (_mainGroup == null || _windowCard == null)
        {
            Debug.LogWarning($"{nameof(EndGamePanelAnimator)}: serialized fields are not assigned.");
            return;
        }

        // Starting state
        _mainGroup.alpha = 0f;
        _windowCard.localScale = Vector3.zero;
        _mainGroup.interactable = false;
        _mainGroup.blocksRaycasts = false;

        if (_sequence != null) _sequence.Kill(true);
        _sequence = DOTween.Sequence();
        _sequence.SetUpdate(true); // Ignoring timeScale = 0 (pause)

        // 1. Fade in background
        _sequence.Append(_mainGroup.DOFade(1f, _duration));
        
        // 2. Card pop-in after the fade
        _sequence.Append(_windowCard.DOScale(1f, _duration).SetEase(Ease.OutBack));

        // Clicks are accepted only after both steps finish, about 1.2 s after enabling with the
        // default 0.6 s duration. Clearing _sequence marks that no animation is running.
        _sequence.OnComplete(() =>
        {
            _mainGroup.interactable = true;
            _mainGroup.blocksRaycasts = true;
            _sequence = null;
        });
    }

    private void OnDisable()
    {
        // The sequence and any tweens on the group or card are completed as they are killed, so a
        // disabled panel holds their end values.
        if (_sequence != null) _sequence.Kill(true);
        DOTween.Kill(_mainGroup, true);
        DOTween.Kill(_windowCard, true);
    }
}
