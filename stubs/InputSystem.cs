// Stand-in for Unity's Input System package (UnityEngine.InputSystem) and its rebinding sample (Samples.RebindUI):
// actions bound to one control each, their started, performed and canceled phases, and interactive rebinding.
// There is no device: the host presses, releases and moves controls by their paths, such as "/Keyboard/e".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string path { get; }
        public string name => path.Substring(path.LastIndexOf('/') + 1);

        public InputControl(string path)
        {
            this.path = path;
        }

        internal bool Is(string other) => string.Equals(path, other, StringComparison.OrdinalIgnoreCase);
    }

    public class InputAction
    {
        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        private object value;
        private bool inProgress;

        public InputControl[] controls { get; internal set; }

        /// <summary>
        /// The name argument is ignored, and a null binding still yields one control with a null
        /// path, unlike Unity, where the action keeps its name and a null binding gives no
        /// bindings.
        /// </summary>
        public InputAction(string name = null, string binding = null)
        {
            controls = new[] { new InputControl(binding) };
        }

        public void Enable()
        {
            if (!InputSystem.enabledActions.Contains(this))
            {
                InputSystem.enabledActions.Add(this);
            }
        }

        /// <summary>
        /// Disabling here drops an action in progress without raising canceled, unlike Unity, which
        /// cancels it.
        /// </summary>
        public void Disable()
        {
            InputSystem.enabledActions.Remove(this);
            inProgress = false;
        }

        /// <summary>
        /// A stored value of another type gives default here, unlike Unity, which throws.
        /// </summary>
        public T ReadValue<T>() => value is T t ? t : default;

        internal void Actuate(object newValue)
        {
            value = newValue;
            bool actuated = !Equals(newValue, 0f) && !Equals(newValue, Vector2.zero);
            if (actuated && !inProgress)
            {
                inProgress = true;
                started?.Invoke(new CallbackContext { action = this, started = true });
            }
            if (actuated)
            {
                performed?.Invoke(new CallbackContext { action = this, performed = true });
            }
            else if (inProgress)
            {
                inProgress = false;
                canceled?.Invoke(new CallbackContext { action = this, canceled = true });
            }
        }

        public struct CallbackContext
        {
            internal InputAction action;

            public bool started { get; internal init; }
            public bool performed { get; internal init; }
            public bool canceled { get; internal init; }

            public T ReadValue<T>() => action.ReadValue<T>();
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action) => new RebindingOperation { action = action };

        public class RebindingOperation : IDisposable
        {
            internal InputAction action;
            private readonly List<string> excluded = new();
            private string cancelPath;
            private Action<RebindingOperation> onComplete;
            private Action<RebindingOperation> onCancel;

            public bool canceled { get; private set; }
            public InputControl selectedControl { get; private set; }

            public RebindingOperation WithControlsExcluding(string path)
            {
                excluded.Add(path);
                return this;
            }

            public RebindingOperation WithCancelingThrough(string path)
            {
                cancelPath = path;
                return this;
            }

            // Controls are pressed one at a time here, so no better match can follow the first.
            public RebindingOperation OnMatchWaitForAnother(float seconds) => this;

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                onCancel = callback;
                return this;
            }

            /// <summary>
            /// Start does not check the action's state, unlike Unity, which throws for an action
            /// that is still enabled.
            /// </summary>
            public RebindingOperation Start()
            {
                InputSystem.rebinding = this;
                return this;
            }

            public void Dispose()
            {
                if (InputSystem.rebinding == this)
                {
                    InputSystem.rebinding = null;
                }
            }

            internal void Match(InputControl control)
            {
                canceled = control.Is(cancelPath);
                if (!canceled && excluded.Any(control.Is))
                {
                    return;
                }
                InputSystem.rebinding = null;
                if (canceled)
                {
                    onCancel?.Invoke(this);
                    return;
                }
                selectedControl = control;
                action.controls = new[] { control };
                onComplete?.Invoke(this);
            }
        }
    }

    // The host's keyboard and mouse: each call runs the enabled actions bound to the control, or the waiting rebinding.
    public static class InputSystem
    {
        internal static readonly List<InputAction> enabledActions = new();
        internal static InputActionRebindingExtensions.RebindingOperation rebinding;

        internal static void Reset()
        {
            enabledActions.Clear();
            rebinding = null;
        }

        public static void Press(string path)
        {
            if (rebinding != null)
            {
                rebinding.Match(new InputControl(path));
                return;
            }
            Actuate(path, 1f);
        }

        public static void Release(string path) => Actuate(path, 0f);

        public static void Move(string path, Vector2 delta) => Actuate(path, delta);

        private static void Actuate(string path, object value)
        {
            foreach (InputAction action in enabledActions.ToArray())
            {
                if (action.controls.Any(control => control.Is(path)))
                {
                    action.Actuate(value);
                }
            }
        }
    }
}

namespace UnityEngine.InputSystem.Samples.RebindUI
{
    /// <summary>
    /// An empty class here, unlike the sample's RebindActionUI, which is a MonoBehaviour.
    /// </summary>
    public class RebindActionUI
    {
    }
}
