// Stand-in for Unity's UnityEngine.Events: UnityAction and UnityEvent (runtime listeners only).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        /// <summary>Calls the listeners in the order they were added; a listener added while invoking waits for the next Invoke, as in Unity.</summary>
        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }
}
