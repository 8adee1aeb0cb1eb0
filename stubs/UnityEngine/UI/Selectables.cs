// Stand-in for Unity's UI Selectable, Navigation, Button, Slider and InputField.
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        [System.Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };

        public Selectable FindSelectableOnLeft() { return Find(Navigation.Mode.Horizontal, navigation.selectOnLeft, Vector3.left); }
        public Selectable FindSelectableOnRight() { return Find(Navigation.Mode.Horizontal, navigation.selectOnRight, Vector3.right); }
        public Selectable FindSelectableOnUp() { return Find(Navigation.Mode.Vertical, navigation.selectOnUp, Vector3.up); }
        public Selectable FindSelectableOnDown() { return Find(Navigation.Mode.Vertical, navigation.selectOnDown, Vector3.down); }

        Selectable Find(Navigation.Mode axis, Selectable explicitTarget, Vector3 localDir)
        {
            if (navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            return (navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * localDir) : null;
        }

        /// <summary>Unity's automatic navigation: the active Selectable lying most nearly in that
        /// direction and closest (score = dot / distance²); positions are the transforms' (no layout).</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 pos = transform.position;
            float maxScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (var sel in FindObjectsOfType<Selectable>())
            {
                // Unity also skips selectables that are not interactable; this stub has no such
                // flag.
                if (sel == this || sel.navigation.mode == Navigation.Mode.None) continue;
                Vector3 v = sel.transform.position - pos;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0) continue;
                float score = dot / v.sqrMagnitude;
                if (score > maxScore) { maxScore = score; best = sel; }
            }
            return best;
        }
    }

    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // Listeners added at run time are not copied by Instantiate in Unity.
        internal override void ResetForCopy() { base.ResetForCopy(); onClick = new ButtonClickedEvent(); }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            // Unity also requires the button to be interactable and plays its pressed transition;
            // here only isActiveAndEnabled is checked.
            if (isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        float min, max = 1f, current;

        /// <summary>
        /// Unity's Slider also fires onValueChanged and rounds under wholeNumbers; this stub only
        /// clamps.
        /// </summary>
        public float minValue { get { return min; } set { min = value; this.value = current; } }
        public float maxValue { get { return max; } set { max = value; this.value = current; } }
        /// <summary>Kept within minValue..maxValue, as in Unity.</summary>
        public float value { get { return current; } set { current = Mathf.Clamp(value, min, max); } }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";

        /// <summary>In Unity a click opens the on-screen keyboard; the stand-in has none.</summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
