using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the bar for displayDuration seconds after each UpdateBar, then hides it again.
/// </summary>
public class HealthBar : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject content; // Child object to toggle visibility
    [SerializeField] private Image fillImage;    // "Health bar" image

    [Header("Settings")]
    [SerializeField] private float displayDuration = 3f; // Visibility time after taking damage

    private float _hideTimer;
    private bool _isVisible;

    private void Awake()
    {
        // Hide interface at start (in case not disabled in prefab)
        Hide();
    }

    public void UpdateBar(float current, float max)
    {
        // A max of zero or below would divide by zero, so the call is ignored and the bar keeps
        // its previous fill and timer.
        if (max <= 0) return;

        // If bar is hidden, show it
        if (!_isVisible)
        {
            content.SetActive(true);
            _isVisible = true;
        }

        // Update bar fill
        fillImage.fillAmount = Mathf.Clamp01(current / max);

        // Reset hide timer to its standard value
        _hideTimer = displayDuration;
    }

    private void Update()
    {
        // No countdown while hidden, so the timer only runs after a visible update.
        if (!_isVisible) return;

        _hideTimer -= Time.deltaTime;
        if (_hideTimer <= 0f)
        {
            Hide();
        }
    }

    public void Hide()
    {
        content.SetActive(false);
        _isVisible = false;
    }
}
