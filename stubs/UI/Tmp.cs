// Stand-in for the TextMeshPro package (TMPro): the engine is not available here. No glyphs are
// drawn; the screen dump shows the text as the screen would (rich-text tags left out).
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        static readonly Regex s_Tags = new Regex("</?[A-Za-z#/][^<>]*>");

        [SerializeField] string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        public float alpha
        {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }

        protected internal override string ScreenText()
        {
            float a = DrawnAlpha();
            string shown = s_Tags.Replace(text, "").Trim();
            if (a <= 0f || shown.Length == 0) return null;
            return "\"" + shown.Replace("\r", "").Replace("\n", "\\n") + "\"" + Alpha(a);
        }
    }

    // Text on a Canvas.
    public class TextMeshProUGUI : TMP_Text { }

    // Text in the world (a mesh renderer).
    public class TextMeshPro : TMP_Text { }
}
