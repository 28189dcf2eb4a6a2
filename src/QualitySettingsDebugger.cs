/*
 * Every updateInterval seconds, rebuilds a rich-text report of Unity quality, shadow, texture,
 * vsync, frame-rate, anti-aliasing, LOD, particle and screen settings and writes it into a
 * TextMeshPro label. Update accumulates frame time and, once the interval is reached, resets the
 * timer and calls UpdateDebugInfo. ForceUpdate runs the same rebuild on demand.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Диагностический компонент для отображения текущих настроек качества
/// </summary>
public class QualitySettingsDebugger : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI debugText;
    [SerializeField] private float updateInterval = 0.5f; // Обновлять каждые 0.5 сек

    private float timer = 0f;

    private void Update()
    {
        timer += Time.deltaTime;
        
        if (timer >= updateInterval)
        {
            // The timer is set to zero rather than reduced by the interval, so any overshoot is
            // dropped and each refresh period runs slightly longer than updateInterval.
            timer = 0f;
            UpdateDebugInfo();
        }
    }

    private void UpdateDebugInfo()
    {
        if (debugText == null)
        {
            // If no label was assigned, this falls back to a label on the same GameObject. With
            // none there, every refresh returns without doing anything.
            debugText = GetComponent<TextMeshProUGUI>();
            if (debugText == null) return;
        }

        // Собираем информацию о настройках
        string info = "=== QUALITY SETTINGS DEBUG ===\n\n";

        // Quality Level
        info += $"<b>Unity Quality Level:</b> {QualitySettings.GetQualityLevel()} ({QualitySettings.names[QualitySettings.GetQualityLevel()]})\n";
        info += $"<b>Available Levels:</b> {string.Join(", ", QualitySettings.names)}\n\n";

        // Shadows
        info += $"<b>Shadows:</b> {QualitySettings.shadows}\n";
        info += $"<b>Shadow Distance:</b> {QualitySettings.shadowDistance}m\n";
        info += $"<b>Shadow Cascades:</b> {QualitySettings.shadowCascades}\n";
        info += $"<b>Shadow Resolution:</b> {QualitySettings.shadowResolution}\n\n";

        // Textures
        info += $"<b>Texture Quality:</b> {GetTextureQualityName(QualitySettings.globalTextureMipmapLimit)}\n";
        info += $"<b>Anisotropic Filtering:</b> {QualitySettings.anisotropicFiltering}\n";
        info += $"<b>Texture Streaming:</b> {QualitySettings.streamingMipmapsActive}\n\n";

        // Performance
        info += $"<b>VSync:</b> {(QualitySettings.vSyncCount > 0 ? "ON" : "OFF")} (Count: {QualitySettings.vSyncCount})\n";
        info += $"<b>Target FPS:</b> {Application.targetFrameRate}\n";
        // This value comes from the last frame alone, so it jumps from frame to frame. For
        // example, a 0.02 s frame shows 50.0.
        info += $"<b>Current FPS:</b> {(1f / Time.deltaTime):F1}\n\n";

        // Anti-Aliasing
        info += $"<b>MSAA:</b> {QualitySettings.antiAliasing}x\n\n";

        // LOD
        info += $"<b>LOD Bias:</b> {QualitySettings.lodBias}\n";
        info += $"<b>Max LOD Level:</b> {QualitySettings.maximumLODLevel}\n\n";

        // Particles
        info += $"<b>Particle Raycast Budget:</b> {QualitySettings.particleRaycastBudget}\n\n";

        // Resolution
        info += $"<b>Screen Resolution:</b> {Screen.width}x{Screen.height} @ {Screen.currentResolution.refreshRateRatio.value:F1}Hz\n";
        info += $"<b>Fullscreen Mode:</b> {Screen.fullScreenMode}\n";

        debugText.text = info;
    }

    private string GetTextureQualityName(int mipmapLimit)
    {
        // Each step up the limit halves texture resolution, so 2 reads as Medium (quarter). Any
        // value outside 0 to 3 is shown as Unknown with the raw number.
        switch (mipmapLimit)
        {
            case 0: return "Ultra (Full Resolution)";
            case 1: return "High (Half Resolution)";
            case 2: return "Medium (Quarter Resolution)";
            case 3: return "Low (Eighth Resolution)";
            default: return $"Unknown ({mipmapLimit})";
        }
    }

    /// <summary>
    /// Принудительное обновление информации (можно вызвать из кода)
    /// </summary>
    public void ForceUpdate()
    {
        UpdateDebugInfo();
    }
}
