// Stand-in for the Input System's devices (Keyboard, Mouse, Gamepad, Key); the example presses their controls.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only some of the Input System's keys are defined here, so the keyboard built from this enum
    /// has controls for just those keys.
    /// </summary>
    public enum Key
    {
        None = 0,
        Space = 1,
        Enter = 2,
        Tab = 3,
        A = 15, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1 = 41, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift = 51,
        RightShift = 52,
        LeftAlt = 53,
        RightAlt = 54,
        LeftCtrl = 55,
        RightCtrl = 56,
        Escape = 60,
        LeftArrow = 61,
        RightArrow = 62,
        UpArrow = 63,
        DownArrow = 64,
        Backspace = 65,
        NumpadEnter = 77,
    }

    // Stand-in only: the input update number, advanced as each frame starts.
    internal static class InputUpdate
    {
        internal static int count;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.EarlyUpdate += Latch;
            EngineLoop.Resetting += () =>
            {
                count = 0;
                Keyboard.current = new Keyboard();
                Mouse.current = new Mouse();
                Gamepad.current = null;
            };
        }

        // Events sent since the last frame take effect together, in order.
        private static void Latch()
        {
            count++;
            Keyboard.current?.Flush();
            Mouse.current?.Flush();
        }
    }

    public abstract class InputDevice
    {
        private readonly Dictionary<string, InputControl> controls =
            new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Action> pending = new List<Action>();

        protected InputDevice(string name)
        {
            this.name = name;
        }

        public string name { get; }

        // Stand-in only: the control with this name ("w", "space", "leftButton", "delta"), or null.
        internal InputControl FindControl(string controlName)
        {
            controls.TryGetValue(controlName, out InputControl control);
            return control;
        }

        internal T Add<T>(T control) where T : InputControl
        {
            controls[control.name] = control;
            return control;
        }

        internal void Queue(Action change)
        {
            pending.Add(change);
        }

        internal virtual void Flush()
        {
            Action[] changes = pending.ToArray();
            pending.Clear();
            foreach (Action change in changes) change();
        }
    }

    public class Keyboard : InputDevice
    {
        private static readonly Dictionary<Key, string> keyNames = new Dictionary<Key, string>
        {
            { Key.Space, "space" }, { Key.Enter, "enter" }, { Key.Tab, "tab" },
            { Key.LeftShift, "leftShift" }, { Key.RightShift, "rightShift" },
            { Key.LeftAlt, "leftAlt" }, { Key.RightAlt, "rightAlt" },
            { Key.LeftCtrl, "leftCtrl" }, { Key.RightCtrl, "rightCtrl" },
            { Key.Escape, "escape" },
            { Key.LeftArrow, "leftArrow" }, { Key.RightArrow, "rightArrow" },
            { Key.UpArrow, "upArrow" }, { Key.DownArrow, "downArrow" },
            { Key.Backspace, "backspace" }, { Key.NumpadEnter, "numpadEnter" },
        };

        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// This stub always has a keyboard here, and a reset puts a fresh one in, whereas the Input
        /// System leaves current null until a keyboard device has been added.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();

        public Keyboard() : base("Keyboard")
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None) continue;
                keys[key] = Add(new KeyControl(this, KeyName(key), key));
            }
            anyKey = Add(new AnyKeyControl(this));
        }

        public KeyControl this[Key key] => keys.TryGetValue(key, out KeyControl control)
            ? control
            : throw new ArgumentOutOfRangeException(nameof(key));

        public IEnumerable<KeyControl> allKeys => keys.Values;

        public AnyKeyControl anyKey { get; }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];

        // Stand-in only: the key goes down (or up) at the start of the next frame.
        public void Press(Key key)
        {
            KeyControl control = this[key];
            Queue(() => control.Apply(true));
        }

        public void Release(Key key)
        {
            KeyControl control = this[key];
            Queue(() => control.Apply(false));
        }

        private static string KeyName(Key key)
        {
            if (keyNames.TryGetValue(key, out string known)) return known;
            if (key >= Key.A && key <= Key.Z) return key.ToString().ToLowerInvariant();
            if (key >= Key.Digit1 && key <= Key.Digit0) return key.ToString().Substring("Digit".Length);
            return key.ToString();
        }
    }

    /// <summary>
    /// This stub's mouse has only leftButton and delta, whereas the Input System's Mouse also has
    /// position, scroll and right, middle, forward and back buttons.
    /// </summary>
    public class Mouse : InputDevice
    {
        private Vector2 pendingDelta;

        public static Mouse current { get; internal set; } = new Mouse();

        public Mouse() : base("Mouse")
        {
            leftButton = Add(new ButtonControl(this, "leftButton"));
            delta = Add(new Vector2Control(this, "delta"));
        }

        public ButtonControl leftButton { get; }
        public Vector2Control delta { get; }

        // Stand-in only: "leftButton" goes down (or up) next frame.
        public void Press(string button)
        {
            ButtonControl control = Button(button);
            Queue(() => control.Apply(true));
        }

        public void Release(string button)
        {
            ButtonControl control = Button(button);
            Queue(() => control.Apply(false));
        }

        // Stand-in only: a movement read as next frame's delta (movements before it add up).
        public void Move(Vector2 movement)
        {
            Queue(() => pendingDelta += movement);
        }

        internal override void Flush()
        {
            pendingDelta = Vector2.zero;
            base.Flush();
            delta.Set(pendingDelta);
        }

        private ButtonControl Button(string button)
        {
            return FindControl(button) as ButtonControl
                ?? throw new ArgumentException("Mouse has no button '" + button + "'.", nameof(button));
        }
    }

    // No gamepad is attached here, so current stays null.
    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }

        /// <summary>
        /// Only four buttons exist in this stub, whereas the Input System's Gamepad also has
        /// sticks, triggers, a d-pad and the other face buttons.
        /// </summary>
        public Gamepad() : base("Gamepad")
        {
            buttonSouth = Add(new ButtonControl(this, "buttonSouth"));
            startButton = Add(new ButtonControl(this, "start"));
            leftShoulder = Add(new ButtonControl(this, "leftShoulder"));
            rightShoulder = Add(new ButtonControl(this, "rightShoulder"));
        }

        public ButtonControl buttonSouth { get; }
        public ButtonControl startButton { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
    }
}
