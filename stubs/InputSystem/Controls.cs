// Stand-in for the Input System's controls (InputControl, ButtonControl, KeyControl, Vector2Control).
namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal InputControl(InputDevice device, string name)
        {
            this.device = device;
            this.name = name;
        }

        public InputDevice device { get; }

        public string name { get; }

        public string path => device == null ? "/" + name : "/" + device.name + "/" + name;

        // How far the control is actuated: 0 at rest.
        public abstract float EvaluateMagnitude();

        public override string ToString()
        {
            return path;
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(InputDevice device, string name) : base(device, name)
        {
        }

        public abstract TValue ReadValue();
    }

    // A button's state as latched at the start of the frame: held, and whether it went
    // down during the events of this frame.
    public class ButtonControl : InputControl<float>
    {
        private bool pressed;
        private int pressedFrame = -1;

        internal ButtonControl(InputDevice device, string name) : base(device, name)
        {
        }

        public virtual bool isPressed => pressed;

        public virtual bool wasPressedThisFrame => pressedFrame == InputUpdate.count;

        public override float ReadValue()
        {
            return isPressed ? 1f : 0f;
        }

        public override float EvaluateMagnitude()
        {
            return ReadValue();
        }

        internal void Apply(bool down)
        {
            if (down == pressed) return;
            pressed = down;
            if (down) pressedFrame = InputUpdate.count;
        }
    }

    public class KeyControl : ButtonControl
    {
        /// <summary>
        /// The key argument is dropped in this stub, so the control keeps no key code to read back,
        /// unlike the Input System's KeyControl, which exposes keyCode.
        /// </summary>
        internal KeyControl(InputDevice device, string name, Key key) : base(device, name)
        {
        }
    }

    // Any key on the keyboard: held while one is, pressed when one goes down.
    public class AnyKeyControl : ButtonControl
    {
        private readonly Keyboard keyboard;

        internal AnyKeyControl(Keyboard keyboard) : base(keyboard, "anyKey")
        {
            this.keyboard = keyboard;
        }

        public override bool isPressed
        {
            get
            {
                foreach (KeyControl key in keyboard.allKeys) if (key.isPressed) return true;
                return false;
            }
        }

        public override bool wasPressedThisFrame
        {
            get
            {
                foreach (KeyControl key in keyboard.allKeys) if (key.wasPressedThisFrame) return true;
                return false;
            }
        }
    }

    /// <summary>
    /// This stub keeps one Vector2 value with no child controls, whereas the Input System's
    /// Vector2Control has x and y axis controls of its own.
    /// </summary>
    public class Vector2Control : InputControl<Vector2>
    {
        private Vector2 value;

        internal Vector2Control(InputDevice device, string name) : base(device, name)
        {
        }

        public override Vector2 ReadValue()
        {
            return value;
        }

        public override float EvaluateMagnitude()
        {
            return value.magnitude;
        }

        internal void Set(Vector2 next)
        {
            value = next;
        }
    }
}
