using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts from an empty scene, fresh PlayerPrefs and an empty log.</summary>
    public abstract class SceneTest : System.IDisposable
    {
        protected SceneTest() { Host.Reset(); }

        /// <summary>Destroys the scene, so the scripts' OnDestroy ends the threads and sockets they opened.</summary>
        public void Dispose() { Host.Reset(); }

        protected static GameObject Make(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }

        protected static T Make<T>(string name, GameObject parent = null) where T : Component
        {
            return Make(name, parent).AddComponent<T>();
        }

        protected static bool Logged(string text) { return Host.Log.Any(l => l.Contains(text)); }
    }
}
