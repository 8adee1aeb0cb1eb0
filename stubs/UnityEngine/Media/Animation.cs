// Stand-in for Unity's Animator and legacy Animation: no controllers or clips exist; the Animator keeps its
// parameters and the state that Play or the host set, and the state's normalizedTime runs with game time.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class AnimationClip : Object
    {
        public float length { get; internal set; }
    }

    public struct AnimatorClipInfo { public AnimationClip clip { get; internal set; } }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        /// <summary>Unity 4's name, the full path hash.</summary>
        public int nameHash { get { return fullPathHash; } }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        /// <summary>True for the state's name or its full path "Base Layer.name".</summary>
        public bool IsName(string name)
        {
            return stateName != null && (name == stateName || name == Animator.LayerName + stateName);
        }
    }

    public class Animator : Behaviour
    {
        internal const string LayerName = "Base Layer.";
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        string state;
        float stateTime, stateLength = 1f;

        static Animator() { Host.OnFrame += Advance; }

        internal override void ResetForCopy() { bools = new Dictionary<string, bool>(bools); }

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>Triggers are kept like bools (no transitions exist to use them up).</summary>
        public void SetTrigger(string name) { bools[name] = true; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out var v) && v; }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName; stateLength = 1f;
            stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        /// <summary>Stand-in only: the host puts the Animator in a state (what a controller's transition would do).</summary>
        public void HostSetState(string name, float normalizedTime = 0f, float length = 1f)
        {
            state = name; stateTime = normalizedTime; stateLength = length > 0f ? length : 1f;
        }

        /// <summary>Blank while the Animator is not active and enabled, as in Unity.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (state == null || !isActiveAndEnabled) return new AnimatorStateInfo();
            return new AnimatorStateInfo
            {
                stateName = state,
                fullPathHash = StringToHash(LayerName + state),
                shortNameHash = StringToHash(state),
                normalizedTime = stateTime,
                length = stateLength
            };
        }

        /// <summary>The current state plays one blank clip of the state's length; none before any state is set.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return state == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = new AnimationClip { length = stateLength } } };
        }

        /// <summary>Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        /// <summary>Each frame, active and enabled Animators move on by deltaTime * speed / length; a disabled or
        /// inactive one drops its state, as Unity resets an Animator when it is disabled.</summary>
        static void Advance()
        {
            foreach (var a in Host.SceneObjects().SelectMany(g => g.components.OfType<Animator>()).ToList())
                if (!a.isActiveAndEnabled) a.state = null;
                else if (a.state != null) a.stateTime += Time.deltaTime * a.speed / a.stateLength;
        }
    }

    /// <summary>Legacy Animation: every clip is blank and one second long.</summary>
    public class Animation : Behaviour
    {
        public bool Play(string animation) { return true; }
        public AnimationClip GetClip(string name) { return new AnimationClip { name = name, length = 1f }; }
    }
}
