// Stand-in for Unity's EventSystem with its StandaloneInputModule: the TV remote's path into the UI.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface ISubmitHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        // Enabled event systems, oldest first; the oldest one still alive is current, as in Unity.
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        static EventSystem() { Host.OnReset += () => systems.Clear(); }

        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
        }

        /// <summary>Whether arrow keys move the selection and the submit keys press it.</summary>
        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject { get { return selected; } }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        /// <summary>Selects the object (null clears). No script listens for select/deselect events, so none are sent.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { this.selected = selected; }

        /// <summary>The stand-in has no pointer over the UI: touches and clicks reach the 3D scene.</summary>
        public bool IsPointerOverGameObject() { return false; }

        protected virtual void OnEnable() { systems.Add(this); }
        protected virtual void OnDisable() { systems.Remove(this); }

        // Unity's default "Submit" buttons are return, keypad enter, space and joystick button 0;
        // "Horizontal"/"Vertical" navigation comes from the arrow keys.
        protected virtual void Update()
        {
            if (current != this || !sendNavigationEvents) return;
            // Like ExecuteEvents, only an active, enabled Selectable gets the move.
            var sel = selected != null ? selected.GetComponent<UI.Selectable>() : null;
            if (sel != null && !sel.isActiveAndEnabled) sel = null;
            UI.Selectable next = null;
            bool moved = true;
            if (Input.GetKeyDown(KeyCode.LeftArrow)) next = sel?.FindSelectableOnLeft();
            else if (Input.GetKeyDown(KeyCode.RightArrow)) next = sel?.FindSelectableOnRight();
            else if (Input.GetKeyDown(KeyCode.UpArrow)) next = sel?.FindSelectableOnUp();
            else if (Input.GetKeyDown(KeyCode.DownArrow)) next = sel?.FindSelectableOnDown();
            else moved = false;
            if (moved)
            {
                if (next != null && next.isActiveAndEnabled) SetSelectedGameObject(next.gameObject);
                return;
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) ||
                Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.JoystickButton0))
                Submit(selected);
        }

        // Sends OnSubmit to each active, enabled ISubmitHandler on the object, like ExecuteEvents.Execute.
        void Submit(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return;
            var data = new BaseEventData(this);
            foreach (var c in target.GetComponents<Component>())
            {
                if (!(c is ISubmitHandler h)) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                h.OnSubmit(data);
            }
        }
    }
}
