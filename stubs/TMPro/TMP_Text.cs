// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TMP_FontAsset: hold text, font and size, raise dirty vertices on change, estimate preferred size.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        string m_text = "";
        float m_fontSize = 36f;
        TMP_FontAsset m_fontAsset;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                value = value ?? "";
                if (m_text == value) return;
                m_text = value;
                SetVerticesDirty();
            }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { if (m_fontAsset == value) return; m_fontAsset = value; SetAllDirty(); }
        }

        public bool enableWordWrapping = true;

        /// <summary>
        /// Preferred size here ignores the assigned font. TextMesh Pro measures with the font
        /// asset's glyphs.
        /// </summary>
        public float preferredWidth { get { return TextMetrics.PreferredWidth(m_text, m_fontSize); } }
        public float preferredHeight { get { return TextMetrics.PreferredHeight(m_text, m_fontSize, enableWordWrapping ? TextMetrics.WrapWidth(rectTransform) : 0f); } }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
