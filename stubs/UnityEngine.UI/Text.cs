// Stand-in for UnityEngine.UI.Text (legacy text): holds its text and font size, raises dirty vertices on change, estimates preferred size.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = "";
        int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { if (m_FontSize == value) return; m_FontSize = value; SetVerticesDirty(); }
        }

        public virtual float preferredWidth { get { return TextMetrics.PreferredWidth(m_Text, m_FontSize); } }
        public virtual float preferredHeight { get { return TextMetrics.PreferredHeight(m_Text, m_FontSize, TextMetrics.WrapWidth(rectTransform)); } }
    }
}
