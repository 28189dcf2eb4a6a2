// Stand-in for Unity's uGUI package (UnityEngine.UI, UnityEngine.EventSystems): the engine is not available here.
// There is no layout and no rendering: raycasts hit nothing; clicks come through UIInput.Press.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        static EventSystem() { Engine.Resetting += () => s_Systems.Clear(); }

        // The first enabled one, as in Unity.
        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;

        protected override void OnEnable() { if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); }

        // No layout: the pointer is never over a UI object.
        public bool IsPointerOverGameObject() => false;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// The event system is dropped and only position is kept, while Unity's PointerEventData
        /// also carries the pointer's button, targets and deltas.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    /// <summary>
    /// Only the two events UIInput.Hover sends exist here; Unity's EventTriggerType also has
    /// PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll and more.
    /// </summary>
    public enum EventTriggerType { PointerEnter, PointerExit }

    // Runs its entries' callbacks for the pointer events that UIInput.Hover sends to its GameObject.
    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        internal void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (var entry in triggers) if (entry.eventID == id) entry.callback.Invoke(data);
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public int sortingLayer;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        // The alpha the screen shows: own alpha times the alpha of every enabled parent CanvasGroup.
        internal float DrawnAlpha()
        {
            float a = color.a;
            foreach (var g in gameObject.GetComponentsInParent<CanvasGroup>())
                if (g.enabled) a *= g.alpha;
            return a;
        }

        internal static string Alpha(float a) => a < 0.995f ? " a=" + a.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : "";
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        protected internal override string ScreenText()
        {
            float a = DrawnAlpha();
            if (a <= 0f || fillAmount <= 0f) return null;
            var sb = new StringBuilder("image");
            if (sprite != null) sb.Append(' ').Append(sprite.name);
            if (fillAmount < 1f) sb.Append(" fill ").Append(fillAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
            return sb.Append(Alpha(a)).ToString();
        }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        /// <summary>
        /// Setting interactable here only stores the flag; in Unity it also updates the visual
        /// transition state.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        // Unity's rule for taking a click: active and enabled, interactable, and no enabled
        // CanvasGroup on it or above it that is not interactable.
        internal bool CanTakeClick()
        {
            if (!isActiveAndEnabled || !interactable) return false;
            // Unlike Unity, the walk does not stop at a group set to ignore parent groups, so a
            // non-interactable group above it still blocks the click.
            foreach (var g in gameObject.GetComponentsInParent<CanvasGroup>())
                if (g.enabled && !g.interactable) return false;
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        // Nothing is laid out on screen, so nothing is hit.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here; Unity recalculates the layout of this root and its children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
