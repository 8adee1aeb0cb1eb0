// Stand-in for Unity's Object: names, Unity's rule that a destroyed object == null, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objName;
        internal bool destroyed;

        public virtual string name { get { return objName; } set { objName = value; } }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return this == other as Object; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb && (!la || ReferenceEquals(a, b));
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (Alive(obj)) Host.ScheduleDestroy(obj, Time.time + t); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Host.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour) || ((Behaviour)c).enabled)) found.Add(c);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Copy(original, null, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Copy(original, parent, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Copy(original, null, position, rotation); }
        public static Object Instantiate(Object original) { return Copy(original, null, null, null); }

        /// <summary>Copies a hierarchy like Unity: the copy is named "name(Clone)", references inside it point into the copy.</summary>
        static Object Copy(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var plain = (Object)original.MemberwiseClone();
                plain.destroyed = false;
                plain.name = original.name + "(Clone)";
                return plain;
            }
            var map = new Dictionary<Object, Object>();
            var copy = srcGo.CloneTree(map);
            copy.name = srcGo.name + "(Clone)";
            foreach (var clone in map.Values) RemapFields(clone, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            copy.isAsset = false;
            copy.EnterScene();
            return map[original];
        }

        internal Object CloneShallow()
        {
            var o = (Object)MemberwiseClone();
            o.destroyed = false;
            return o;
        }

        static void RemapFields(Object clone, Dictionary<Object, Object> map)
        {
            if (!(clone is MonoBehaviour)) return;
            // Only MonoBehaviour fields holding a single Object or an Object[] are pointed into
            // the copy; references kept in lists or nested serializable classes still point at the
            // original, unlike Unity, which remaps every serialized reference.
            for (var t = clone.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(clone);
                    if (v is Object o && map.TryGetValue(o, out var m)) f.SetValue(clone, m);
                    else if (v is Object[] arr && arr.Any(a => a != null && map.ContainsKey(a)))
                    {
                        var na = (Object[])arr.Clone();
                        for (int i = 0; i < na.Length; i++) if (na[i] != null && map.TryGetValue(na[i], out var mi)) na[i] = mi;
                        f.SetValue(clone, na);
                    }
                }
        }
    }
}
