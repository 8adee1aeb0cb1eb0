// Stand-in for Unity's Component, Behaviour and MonoBehaviour (coroutines, Invoke, messages).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        GameObject owner;
        internal void Attach(GameObject go) { owner = go; }
        internal virtual void ResetForCopy() { }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
        /// <summary>
        /// Any string is stored and compared as is in this stub, unlike Unity, which reports an
        /// error for a tag that is not defined in the project.
        /// </summary>
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public bool CompareTag(string t) { return owner.CompareTag(t); }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(string type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
    }

    public partial class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (gameObject != null && gameObject.inScene && gameObject.activeInHierarchy) Host.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled { get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;
        internal List<Coroutine> coroutines = new List<Coroutine>();
        internal List<Host.Invocation> invokes = new List<Host.Invocation>();

        internal override void ResetForCopy()
        {
            awoken = started = onEnableCalled = false;
            coroutines = new List<Coroutine>();
            invokes = new List<Host.Invocation>();
        }

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Host.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, value == null ? new object[0] : new[] { value });
            return Host.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(string methodName) { coroutines.RemoveAll(c => { if (c.methodName == methodName) { c.done = true; return true; } return false; }); }
        public void StopCoroutine(Coroutine routine) { if (routine != null && coroutines.Remove(routine)) routine.done = true; }
        public void StopAllCoroutines() { foreach (var c in coroutines) c.done = true; coroutines.Clear(); }

        public void Invoke(string methodName, float time) { invokes.Add(new Host.Invocation { method = methodName, at = Time.time + time, repeat = -1 }); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { invokes.Add(new Host.Invocation { method = methodName, at = Time.time + time, repeat = repeatRate }); }
        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }
        public bool IsInvoking(string methodName) { return invokes.Exists(i => i.method == methodName); }
    }
}
