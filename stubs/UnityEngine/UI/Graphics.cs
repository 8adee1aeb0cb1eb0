// Stand-in for Unity's UI graphics (Graphic, Text, Image, RawImage, Outline) and the Font asset: they only hold what the scripts set.
namespace UnityEngine
{
    public class Font : Object { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        static Material defaultMaterial;
        Material materialValue;

        public virtual Color color { get; set; } = Color.white;
        /// <summary>Unset, it is the shared default UI material, as in Unity.</summary>
        public virtual Material material
        {
            get { return materialValue != null ? materialValue : (defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("UI/Default")))); }
            set { materialValue = value; }
        }
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Outline : MonoBehaviour { }
}
