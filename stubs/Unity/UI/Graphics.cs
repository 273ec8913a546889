// Stand-in for UnityEngine.UI (Unity UI) graphics: Graphic, Text, Image, Canvas, CanvasScaler. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public bool raycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        public int fontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        /// <summary>Width of the longest line, rich-text tags dropped: half an em per ASCII char, a full em otherwise.</summary>
        public virtual float preferredWidth
        {
            get
            {
                float best = 0;
                foreach (var line in Plain().Split('\n'))
                {
                    float w = 0;
                    foreach (char c in line) w += c < 128 ? fontSize * 0.5f : fontSize;
                    if (w > best) best = w;
                }
                return best;
            }
        }

        /// <summary>
        /// Counts lines at 1.15 × fontSize each with no wrapping (for example, "a\nb" at size 14
        /// gives 2 * 14 * 1.15 = 32.2), whereas Unity measures with the font's metrics.
        /// </summary>
        public virtual float preferredHeight { get { return Plain().Split('\n').Length * fontSize * 1.15f; } }

        private string Plain() { return System.Text.RegularExpressions.Regex.Replace(m_Text, "</?(b|i|size|color)(=[^>]*)?>", ""); }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float alphaHitTestMinimumThreshold;
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
        public bool overrideSorting;
    }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight;
    }
}
