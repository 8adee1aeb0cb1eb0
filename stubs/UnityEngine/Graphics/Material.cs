// Stand-in for Unity's Material and Shader: plain property holders, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        Shader() { }
        /// <summary>Every shader name exists in the stand-in; the same name gives the same Shader.</summary>
        public static Shader Find(string name)
        {
            if (!known.TryGetValue(name, out var s) || s == null) known[name] = s = new Shader { name = name };
            return s;
        }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Color color { get; set; } = Color.white;

        public Material(Shader shader) { name = ""; this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader; mainTexture = source.mainTexture; color = source.color;
            mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale;
            matrices = new Dictionary<string, Matrix4x4>(source.matrices);
        }

        public void SetMatrix(string name, Matrix4x4 value) { matrices[name] = value; }
    }
}
