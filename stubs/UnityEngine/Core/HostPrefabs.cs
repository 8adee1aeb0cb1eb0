// Stand-in only (the engine's part): what a bundle's prefab holds, since a prefab is not stored as a file.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Prefab name (any case) → fills the blank prefab asset with the components and children the
        /// real prefab has (children made with GameObject.CreateAsset and parented to it). Cleared by Reset.</summary>
        public static readonly Dictionary<string, Action<GameObject>> PrefabBuilders = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase);

        static readonly bool prefabResetHooked = HookPrefabReset();
        static bool HookPrefabReset() { OnReset += PrefabBuilders.Clear; return true; }

        internal static GameObject Prefab(string name)
        {
            var go = GameObject.CreateAsset(name);
            if (PrefabBuilders.TryGetValue(name, out var build)) build(go);
            return go;
        }
    }
}
