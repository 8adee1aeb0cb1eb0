// Stand-in for Unity's Renderer, MeshRenderer, MeshFilter and Mesh: materials and mesh data, nothing is drawn.
using System;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        static Material defaultMaterial;
        Material shared;
        bool ownsMaterial;

        /// <summary>A renderer in a scene starts with Unity's shared "Default-Material".</summary>
        public Material sharedMaterial
        {
            get
            {
                if (shared == null) shared = defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" });
                return shared;
            }
            set { shared = value; ownsMaterial = false; }
        }

        /// <summary>Like Unity: the first access copies the shared material into this renderer's own "(Instance)".</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    var src = sharedMaterial;
                    shared = new Material(src) { name = src.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return shared;
            }
            set { sharedMaterial = value; }
        }

        internal override void ResetForCopy() { base.ResetForCopy(); ownsMaterial = false; }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class MeshFilter : Component
    {
        Mesh meshValue;
        /// <summary>Like Unity, reading an empty filter's mesh gives it a new empty mesh.</summary>
        public Mesh mesh
        {
            get { return meshValue ?? (meshValue = new Mesh { name = "" }); }
            set { meshValue = value; }
        }
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];

        /// <summary>The box around the vertices, in the mesh's own space.</summary>
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 min = vertices[0], max = vertices[0];
                foreach (var v in vertices)
                {
                    min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                    max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }
}
