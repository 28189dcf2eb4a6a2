// Stand-in for the Unity engine's camera, screen, quality settings, renderers, materials, sprites and canvas types (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    // An orthographic camera looking down -z with no rotation.
    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> All = new List<Camera>();
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;

        public static Camera main =>
            All.FirstOrDefault(c => !c._destroyed && c._enabled && c._go.activeInHierarchy && !c._go.IsAsset && c._go.CompareTag("MainCamera"));

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float unitsPerPixel = orthographicSize * 2f / Screen.height;
            return new Vector3(cam.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                               cam.y + (position.y - Screen.height / 2f) * unitsPerPixel, cam.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float pixelsPerUnit = Screen.height / (orthographicSize * 2f);
            return new Vector3(Screen.width / 2f + (position.x - cam.x) * pixelsPerUnit,
                               Screen.height / 2f + (position.y - cam.y) * pixelsPerUnit, position.z - cam.z);
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public RefreshRate refreshRateRatio { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed here at 1920 by 1080, with a 60 Hz refresh and a window mode that
        /// never changes, whereas Unity reports the real window and display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static Resolution currentResolution => new Resolution { refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        public static FullScreenMode fullScreenMode => FullScreenMode.FullScreenWindow;
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    // The project's quality list with its top level selected; plain values, nothing renders.
    public static class QualitySettings
    {
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => 5;
        public static ShadowQuality shadows => ShadowQuality.All;
        public static float shadowDistance => 150f;
        public static int shadowCascades => 4;
        public static ShadowResolution shadowResolution => ShadowResolution.VeryHigh;
        public static int globalTextureMipmapLimit => 0;
        public static AnisotropicFiltering anisotropicFiltering => AnisotropicFiltering.ForceEnable;
        public static bool streamingMipmapsActive => false;
        public static int vSyncCount => 1;
        public static int antiAliasing => 2;
        public static float lodBias => 2f;
        public static int maximumLODLevel => 0;
        public static int particleRaycastBudget => 4096;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    // Editor-only drawing: nothing is drawn.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Material(Material source) { name = source.name; color = source.color; }
        internal Material() { }
    }

    // No pixels are kept: textures and sprites are blank named assets.
    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
        Sprite() { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        internal static string Rgba(Color c) => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", c.r, c.g, c.b, c.a);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        protected internal override string ScreenText() => $"sprite {(sprite != null ? sprite.name : "none")} color {Rgba(color)}";
    }

    public sealed class LineRenderer : Renderer
    {
        List<Vector3> _points = new List<Vector3>();
        Material _material;
        [NonSerialized] bool _ownMaterial;

        public int positionCount
        {
            get => _points.Count;
            set { while (_points.Count < value) _points.Add(Vector3.zero); if (value >= 0 && _points.Count > value) _points.RemoveRange(value, _points.Count - value); }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _points.Count) { Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds!"); return; }
            _points[index] = position;
        }
        public Vector3 GetPosition(int index) => index >= 0 && index < _points.Count ? _points[index] : Vector3.zero;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        // Reading material gives this renderer its own copy, as the engine does.
        public Material material
        {
            get
            {
                if (!_ownMaterial) { _material = _material != null ? new Material(_material) : new Material { name = "Default-Line" }; _ownMaterial = true; }
                return _material;
            }
            set { _material = value; _ownMaterial = false; }
        }

        protected internal override string ScreenText()
        {
            var pts = _points.Select(p => useWorldSpace ? p : _go._transform.TransformPoint(p))
                .Select(p => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", p.x, p.y));
            Color c = _material != null ? startColor * _material.color : startColor;
            return string.Format(CultureInfo.InvariantCulture, "line {0} width {1:F2} color {2}", string.Join(" -> ", pts), startWidth, Rgba(c));
        }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// This does nothing here, whereas in Unity it makes every canvas update its content at
        /// once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        protected internal override string ScreenText() => string.Format(CultureInfo.InvariantCulture, "alpha {0:F2}", alpha);
    }

    public static class RectTransformUtility
    {
        // A null camera means a screen-space overlay canvas, whose world units are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}
