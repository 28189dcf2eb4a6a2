// Stand-in for Unity's Input System package (UnityEngine.InputSystem) and for the player's
// pointer reaching UI elements (UIInput): the engine and its devices are not available here.
// The host feeds input: a press is seen (wasPressedThisFrame) during the next Engine.Step() and
// cleared when that frame ends (Engine.FrameEnded); Engine.Resetting clears all input state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool m_Pressed;
        public bool wasPressedThisFrame => m_Pressed;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 m_Value;
        public Vector2 ReadValue() => m_Value;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Mouse
    {
        static readonly Mouse s_Mouse = new Mouse();
        public static Mouse current => s_Mouse;

        static Mouse()
        {
            Engine.FrameEnded += () => { s_Mouse.leftButton.m_Pressed = false; s_Mouse.rightButton.m_Pressed = false; };
            Engine.Resetting += () =>
            {
                s_Mouse.leftButton.m_Pressed = s_Mouse.rightButton.m_Pressed = false;
                s_Mouse.position.m_Value = Vector2.zero;
            };
        }

        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();

        // Feed: moves the pointer to a screen position (pixels); it stays there.
        public void Warp(Vector2 screenPos) => position.m_Value = screenPos;

        // Feed: a click of the left (or right) button, seen during the next frame.
        public void Press(bool right) => (right ? rightButton : leftButton).m_Pressed = true;
    }

    public class Keyboard
    {
        static readonly Keyboard s_Keyboard = new Keyboard();
        public static Keyboard current => s_Keyboard;

        static Keyboard()
        {
            Action clear = () => { foreach (var k in s_Keyboard.m_Keys.Values) k.m_Pressed = false; };
            Engine.FrameEnded += clear;
            Engine.Resetting += clear;
        }

        readonly Dictionary<string, KeyControl> m_Keys = new Dictionary<string, KeyControl>();

        KeyControl Key(string key)
        {
            if (!m_Keys.TryGetValue(key, out var k)) m_Keys[key] = k = new KeyControl();
            return k;
        }

        public KeyControl sKey => Key("s");
        public KeyControl mKey => Key("m");

        // Feed: a key press by name ("s", "m", "escape", "space", ...), seen during the next frame.
        public void Press(string key) => Key((key ?? "").ToLowerInvariant()).m_Pressed = true;
    }
}

namespace UnityEngine.EventSystems
{
    // The player's click on a UI button, found by name (the GameObject's name for uGUI, the
    // element's name for UI Toolkit). Returns false when there is none or it can't take the click.
    public static class UIInput
    {
        static GameObject s_Over;
        static UIInput() { Engine.Resetting += () => s_Over = null; }

        public static bool Press(string name)
        {
            var buttons = Object.FindObjectsByType<UnityEngine.UI.Button>(FindObjectsSortMode.None)
                .Where(b => b != null && b.gameObject.name == name && b.gameObject.activeInHierarchy);
            foreach (var b in buttons)
            {
                if (!b.CanTakeClick()) continue;
                b.onClick.Invoke();
                return true;
            }
            foreach (var doc in Object.FindObjectsByType<UnityEngine.UIElements.UIDocument>(FindObjectsSortMode.None))
            {
                if (doc == null || !doc.isActiveAndEnabled) continue;
                foreach (var e in doc.rootVisualElement.Tree().OfType<UnityEngine.UIElements.Button>())
                    if (e.name == name && e.Click()) return true;
            }
            return false;
        }

        // The pointer moves onto the active UI element of that name: the element it was over gets
        // PointerExit, this one PointerEnter. Returns false when there is none.
        public static bool Hover(string name)
        {
            var target = Object.FindObjectsByType<RectTransform>(FindObjectsSortMode.None)
                .FirstOrDefault(r => r.gameObject.name == name);
            if (target == null) return false;
            if (target.gameObject == s_Over) return true;
            Leave();
            s_Over = target.gameObject;
            Send(EventTriggerType.PointerEnter);
            return true;
        }

        // The pointer leaves the UI element it was over (it moved into the world).
        public static void Leave()
        {
            if (s_Over != null) Send(EventTriggerType.PointerExit);
            s_Over = null;
        }

        static void Send(EventTriggerType id)
        {
            foreach (var trigger in s_Over.GetComponents<EventTrigger>()) trigger.Execute(id, new PointerEventData(EventSystem.current));
        }
    }
}
