// Stand-in for the Unity engine (UnityEngine.UI): a text graphic holding its string and sizes; its preferred size is estimated from the text.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value)
                    return;
                m_Text = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; SetVerticesDirty(); } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; SetVerticesDirty(); } }

        // Without font metrics a glyph is taken as half the font size wide and a line as the font size high.
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_Text.Split('\n'))
                    longest = Mathf.Max(longest, line.Length);
                return longest * m_FontSize * 0.5f;
            }
        }

        public virtual float preferredHeight
        {
            get { return m_Text.Length == 0 ? 0f : m_Text.Split('\n').Length * m_FontSize; }
        }

        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
    }
}
