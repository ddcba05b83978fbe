// Stand-in for Unity's Input System package (not the real package): actions and their phases.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        internal static readonly List<InputAction> enabled = new List<InputAction>();
        internal static readonly Dictionary<string, object> controls = new Dictionary<string, object>();

        readonly string name;
        object value; // null while at rest

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name) { this.name = name; }

        // A control already moved when the action is enabled starts it.
        public void Enable()
        {
            if (enabled.Contains(this)) return;
            enabled.Add(this);
            if (controls.TryGetValue(name, out object held)) Actuate(held);
        }

        public void Disable() => enabled.Remove(this);

        // Device side: the host moves the control bound to the actions of that name. From rest an
        // enabled action starts and performs; another value performs; back to rest (the default) cancels.
        public static void Actuate(string name, object value)
        {
            controls[name] = value;
            foreach (var action in enabled.FindAll(a => a.name == name)) action.Actuate(value);
        }

        void Actuate(object to)
        {
            bool atRest = to.Equals(Activator.CreateInstance(to.GetType()));
            if (to.Equals(value) || atRest && value == null) return;
            bool fromRest = value == null;
            value = atRest ? null : to;
            if (atRest)
            {
                canceled?.Invoke(new CallbackContext(to, InputActionPhase.Canceled));
                return;
            }
            if (fromRest) started?.Invoke(new CallbackContext(to, InputActionPhase.Started));
            performed?.Invoke(new CallbackContext(to, InputActionPhase.Performed));
        }

        public struct CallbackContext
        {
            readonly object value;
            readonly InputActionPhase phase;

            internal CallbackContext(object value, InputActionPhase phase) { this.value = value; this.phase = phase; }

            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public T ReadValue<T>() where T : struct => (T)value;
            public bool ReadValueAsButton() => ReadValue<float>() >= 0.5f;
        }
    }

    public enum InputActionPhase { Started, Performed, Canceled }

    // Enables and disables its actions together.
    public class InputActionMap
    {
        readonly List<InputAction> actions = new List<InputAction>();

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name);
            actions.Add(action);
            return action;
        }

        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());
    }
}
