// Stand-in for UnityEngine.UI.Text (legacy text): holds its text and font size, raises dirty vertices on change, estimates preferred size.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = "";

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
    }
}
