using UnityEngine;
using TMPro;
using DG.Tweening;
using Core.Pooling;

/// <summary>
/// Hasar popup'u. PoolManager üzerinden spawn/despawn edilir.
/// </summary>
public class DamagePopup : MonoBehaviour, IPoolable
{
    [SerializeField] private float _moveUpDistance = 0.8f;
    [SerializeField] private float _lifetime = 1f;
    [SerializeField] private float _punchScale = 0.3f;

    [SerializeField] private TextMeshPro _textMesh;

    /// <summary>
    /// Holds the pop, float and fade chain whose OnComplete despawns the popup; killing it without
    /// building a new one leaves the popup on screen.
    /// </summary>
    private Sequence _sequence;
    private Tween _scaleTween;
    public System.Action<int> OnFinished;

    private void OnValidate()
    {
        if (_textMesh == null)
        {
            _textMesh = GetComponentInChildren<TextMeshPro>();
        }
    }

    /// <summary>
    /// Set true once pop and jump end; AddAmount uses it to decide whether the float and fade
    /// restart now or after the pop.
    /// </summary>
    private bool _appearanceDone;
    private float _accumulated;
    private int _targetId;
    private int _currentTargetId;

    /// <summary>
    /// Pooled instances come back faded to alpha 0 and at full scale; reset both so the popup
    /// doesn't flash before Setup runs the pop.
    /// </summary>
    public void OnSpawn()
    {
        transform.localScale = Vector3.zero;
        _sequence?.Kill();
        if (_textMesh != null)
        {
            _textMesh.color = new Color(_textMesh.color.r, _textMesh.color.g, _textMesh.color.b, 1f);
        }
    }

    public void OnDespawn()
    {
        _sequence?.Kill();
    }

    public void Setup(float amount, Color color, int targetId)
    {
        // Stop any ongoing tweens from previous use
        transform.DOKill();
        _sequence?.Kill();

        transform.localScale = Vector3.zero;
        Vector3 p = transform.position;
        // Z is forced to 0 whatever depth the spawn position had.
        transform.position = new Vector3(p.x, p.y, 0f);
        _accumulated = amount;
        _targetId = targetId;
        _currentTargetId = targetId;

        if (_textMesh != null)
        {
            // Shows the rounded running total: hits of 7.4 and 5.4 show 7, then 13, not the 12
            // you'd get by adding rounded hits.
            _textMesh.text = Mathf.RoundToInt(_accumulated).ToString();
            _textMesh.color = color;
            _textMesh.alpha = 1f;
        }

        // Run a fresh spawn animation for new popups (one-time)
        PlaySpawnAnimation();
    }

    public void AddAmount(float extraAmount)
    {
        _accumulated += extraAmount;
        if (_textMesh != null)
        {
            _textMesh.text = Mathf.RoundToInt(_accumulated).ToString();
        }

        // Play a quick punch to indicate accumulation, but do NOT restart the appearance animation.
        _scaleTween?.Kill();
    // The shake isn't stored, so killing _scaleTween doesn't stop it; only transform.DOKill in
    // Setup does.
    transform.DOShakePosition(0.2f, 0.04f, 12, 90f, false, true, ShakeRandomnessMode.Full);
        // Punch goes to 1.25x over 0.1s and back to 1x over 0.2s. It is kept so the next hit can
        // stop it before starting its own.
        _scaleTween = DOTween.Sequence()
            .Append(transform.DOScale(1.25f, 0.1f).SetEase(Ease.OutQuad))
            .Append(transform.DOScale(1f, 0.2f).SetEase(Ease.OutSine));

        if (_textMesh != null)
        {
            // flash color briefly
            _textMesh.DOKill();
            // Two yoyo loops go to white and back to the popup's color; the zero-length fade sets
            // alpha back to 1 in case the fade-out had started.
            _textMesh.DOColor(Color.white, 0.075f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
            _textMesh.DOFade(1f, 0f);
        }

        // If the appearance animation (float + fade) was already completed,
        // restart the float-and-fade portion so the user sees the refreshed lifetime.
        if (!_appearanceDone)
        {
            // The initial appearance still running -> don't restart, otherwise the pop will reappear.
            if (_sequence != null && _sequence.IsActive())
            {
                // Append a short callback so that the float/fade will run right after pop completes
                _sequence.AppendCallback(() => RestartFloatAndFade(0.5f));
            }
        }
        else
        {
            // The fade restarts 0.5s after the hit: 0.5 + 0.45 float + 0.7 fade, so the popup
            // lasts about 1.65s past the latest hit.
            RestartFloatAndFade(0.5f);
        }
    }

    /// <summary>
    /// Timeline: pop (0.25s) and jump (0.4s) run together to 0.4s, float runs from 0.4 to 0.85s,
    /// and fade with rise from 0.85 to 1.55s. Height gained is 0.6 + 0.2 + 0.6 = 1.4 units.
    /// </summary>
    private void PlaySpawnAnimation()
    {
        _sequence?.Kill();
        _appearanceDone = false;

        float popDuration = 0.25f;
        float jumpDuration = 0.4f;
        float floatDuration = 0.45f;
        float fadeDuration = 0.7f;

        // Random horizontal offset for natural feel
        float xOffset = Random.Range(-0.3f, 0.3f);
        // Taken from the position Setup set, so each popup gets its own ±0.3 x spread.
        Vector3 jumpTarget = transform.position
                             + new Vector3(xOffset, 0.6f, 0f);

        // Start
        transform.localScale = Vector3.zero;

        _sequence = DOTween.Sequence();

        // 1) Pop spawn
        var popTween = transform.DOScale(1f, popDuration).SetEase(Ease.OutQuart);

        // 2) Jump animation (DOJump)
        var jumpTween = transform.DOJump(jumpTarget, 0.6f, 1, jumpDuration).SetEase(Ease.OutCubic);

        // Play pop and jump together
        _sequence.Append(popTween);
        // Join starts the jump together with the pop instead of after it.
        _sequence.Join(jumpTween);

        // Mark appearance complete right after the pop/jump so we can restart float/fade later if needed
        _sequence.AppendCallback(() => _appearanceDone = true);

        // 3) Floating - Float upward
        _sequence.Append(
            transform.DOMoveY(0.2f, floatDuration)
                     .SetRelative()
                     .SetEase(Ease.Linear)
        );

        // Then fade out
        if (_textMesh != null)
        {
            _sequence.Append(_textMesh.DOFade(0f, fadeDuration));
        }
        else
        {
            // If no mesh, just wait for the fade's duration
            _sequence.AppendInterval(fadeDuration);
        }

        // Keep moving upward while fading
        _sequence.Join(
            transform.DOMoveY(0.6f, fadeDuration)
                     .SetRelative()
                     .SetEase(Ease.InQuad)
        );

        // Callback when finished
        _sequence.OnComplete(() =>
        {
            OnFinished?.Invoke(_targetId);
            // OnFinished, through the manager, and this call remove the same entry; removing a
            // missing key does nothing.
            try { DamagePopupManager.Instance?.UnregisterPopup(_currentTargetId); } catch { }
            if (PoolManager.Instance != null)
            {
                // Without a pool the object is destroyed instead of reused.
                PoolManager.Instance.Despawn(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        });
    }

    /// <summary>
    /// Restarts the floating + fading portion of the popup (used when the popup already appeared
    /// but a new damage arrives and we want the fade to reappear). This does NOT replay the pop/scale animation.
    /// </summary>
    private void RestartFloatAndFade(float extraDelay)
    {
        // Kill any existing sequence first so the float+fade restarts cleanly.
        _sequence?.Kill();

        float floatDuration = 0.45f;
        float fadeDuration = 0.7f;

        // Start fresh sequence to ensure sequence completion callback is attached
        _sequence = DOTween.Sequence();

        // Complete any mesh color tweens (we'll apply a new fade), so AddAmount's reset to full
        // alpha takes effect
        if (_textMesh != null)
        {
            _textMesh.DOKill(true);
        }

        if (extraDelay > 0f)
        {
            _sequence.AppendInterval(extraDelay);
        }

        // Float up
        _sequence.Append(
            transform.DOMoveY(0.2f, floatDuration)
                     .SetRelative()
                     .SetEase(Ease.Linear)
        );

        // Then fade out while moving further up
        if (_textMesh != null)
        {
            _sequence.Append(_textMesh.DOFade(0f, fadeDuration));
            _sequence.Join(
                transform.DOMoveY(0.6f, fadeDuration)
                         .SetRelative()
                         .SetEase(Ease.InQuad)
            );
        }
        else
        {
            _sequence.AppendInterval(fadeDuration);
        }

        // Callback when finished
        _sequence.OnComplete(() =>
        {
            OnFinished?.Invoke(_targetId);
            try { DamagePopupManager.Instance?.UnregisterPopup(_currentTargetId); } catch { }
            if (PoolManager.Instance != null)
            {
                PoolManager.Instance.Despawn(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        });
    }
}
