// Stand-in only (the engine's part): the prefabs that asset bundles hold, which cannot be stored as files.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>By asset name: the prefab (made with GameObject.CreateAsset) a bundle gives for that name;
        /// names not here give a blank placeholder prefab.</summary>
        public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        static readonly bool prefabsResetHooked = HookPrefabsReset();
        static bool HookPrefabsReset() { OnReset += Prefabs.Clear; return true; }
    }
}
