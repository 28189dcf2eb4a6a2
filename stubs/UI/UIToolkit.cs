// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the engine is not available here.
// A UXML file becomes a tree of VisualElements; there is no layout, no styling beyond display,
// visibility and picking, and clicks come through UnityEngine.EventSystems.UIInput.Press.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum PickingMode { Position, Ignore }

    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public StyleEnum(T v) { value = v; }
        public T value { get; set; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public bool Equals(StyleEnum<T> other) => EqualityComparer<T>.Default.Equals(value, other.value);
        public override bool Equals(object obj) => obj is StyleEnum<T> o && Equals(o);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public override string ToString() => value.ToString();
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
    }

    public class VisualElement
    {
        class InlineStyle : IStyle { public StyleEnum<DisplayStyle> display { get; set; } }

        readonly List<VisualElement> m_Children = new List<VisualElement>();

        public string name { get; set; }
        public IStyle style { get; } = new InlineStyle();
        public bool visible { get; set; } = true;
        public PickingMode pickingMode { get; set; } = PickingMode.Position;
        public VisualElement parent { get; private set; }

        public void Add(VisualElement child)
        {
            child.parent?.m_Children.Remove(child);
            child.parent = this;
            m_Children.Add(child);
        }

        // This element and its descendants, depth first.
        internal IEnumerable<VisualElement> Tree()
        {
            yield return this;
            foreach (var c in m_Children)
                foreach (var d in c.Tree()) yield return d;
        }

        public T Q<T>(string name = null) where T : VisualElement =>
            Tree().OfType<T>().FirstOrDefault(e => name == null || e.name == name);

        // Shown: neither it nor any ancestor has display None or is invisible.
        internal bool IsShown()
        {
            for (var e = this; e != null; e = e.parent)
                if (e.style.display.value == DisplayStyle.None || !e.visible) return false;
            return true;
        }
    }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement { }

    public class Button : TextElement
    {
        public event Action clicked;

        // A pointer click: only while shown and picking (the button itself and its document root).
        internal bool Click()
        {
            VisualElement top = this;
            while (top.parent != null) top = top.parent;
            if (!IsShown() || pickingMode == PickingMode.Ignore || top.pickingMode == PickingMode.Ignore) return false;
            clicked?.Invoke();
            return true;
        }
    }

    // A UXML view: each Clone builds a fresh tree of elements from the file's XML.
    public class VisualTreeAsset : ScriptableObject
    {
        XElement m_Xml;

        public static VisualTreeAsset LoadFromFile(string path)
        {
            var doc = XDocument.Load(path);
            return new VisualTreeAsset { m_Xml = doc.Root, name = System.IO.Path.GetFileNameWithoutExtension(path) };
        }

        // The children of the <UXML> root element go under the given root.
        internal void CloneTree(VisualElement target)
        {
            foreach (var x in m_Xml.Elements()) AddElement(target, x);
        }

        static void AddElement(VisualElement parent, XElement x)
        {
            string kind = x.Name.LocalName;
            if (kind == "Style" || kind == "Template") return;
            VisualElement e = kind == "Button" ? new Button() : kind == "Label" ? new Label() : new VisualElement();
            e.name = (string)x.Attribute("name");
            if (e is TextElement t) t.text = (string)x.Attribute("text") ?? "";
            if ((string)x.Attribute("picking-mode") == "Ignore") e.pickingMode = PickingMode.Ignore;
            string style = ((string)x.Attribute("style") ?? "").Replace(" ", "");
            if (style.Contains("display:none")) e.style.display = DisplayStyle.None;
            if (style.Contains("visibility:hidden")) e.visible = false;
            parent.Add(e);
            foreach (var c in x.Elements()) AddElement(e, c);
        }
    }

    public class UIDocument : MonoBehaviour
    {
        [SerializeField] VisualTreeAsset m_VisualTreeAsset;
        VisualElement m_Root;

        public VisualTreeAsset visualTreeAsset { get => m_VisualTreeAsset; set => m_VisualTreeAsset = value; }

        // Built from the view when the document is enabled (or first asked for), dropped when it
        // is disabled, so enabling it again gives a fresh tree, as in Unity.
        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = new VisualElement();
                    m_VisualTreeAsset?.CloneTree(m_Root);
                }
                return m_Root;
            }
        }

        void OnEnable() { _ = rootVisualElement; }
        void OnDisable() { m_Root = null; }

        // What the screen shows of the view: the texts of its shown labels and buttons.
        protected internal override string ScreenText()
        {
            if (m_Root == null || !m_Root.IsShown()) return null;
            var parts = m_Root.Tree().OfType<TextElement>().Where(e => e.IsShown() && e.text.Length > 0)
                .Select(e => e is Button ? "[" + e.text + "]" : "\"" + e.text + "\"").ToList();
            return parts.Count > 0 ? string.Join(" ", parts) : null;
        }
    }

    // The engine's switch for UI Toolkit's threaded text jobs; the game's start-up scripts turn it off.
    internal static class UITKTextJobSystem
    {
        public static bool enabled { get; set; } = true;
    }
}
