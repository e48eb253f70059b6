// Stand-in for the Input System's actions (InputSystem.actions, InputActionAsset, InputActionMap, InputAction)
// read from a project's .inputactions JSON and resolved against the stand-in devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        private const string ProjectActionsFile = "InputSystem_Actions.inputactions";

        private static InputActionAsset projectActions;
        private static bool loaded;

        // The project-wide actions, from the file beside the game; enabled from the start,
        // as the engine enables them on entering play.
        public static InputActionAsset actions
        {
            get
            {
                if (!loaded)
                {
                    loaded = true;
                    string file = Path.Combine(AppContext.BaseDirectory, ProjectActionsFile);
                    if (File.Exists(file))
                    {
                        projectActions = InputActionAsset.FromJson(File.ReadAllText(file));
                        projectActions.name = Path.GetFileNameWithoutExtension(file);
                        projectActions.Enable();
                    }
                }
                return projectActions;
            }
            set
            {
                loaded = true;
                projectActions = value;
            }
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () =>
            {
                projectActions = null;
                loaded = false;
            };
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public static InputActionAsset FromJson(string json)
        {
            InputActionAsset asset = CreateInstance<InputActionAsset>();
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                JsonElement root = doc.RootElement;
                if (root.TryGetProperty("name", out JsonElement name)) asset.name = name.GetString();
                if (root.TryGetProperty("maps", out JsonElement maps))
                {
                    foreach (JsonElement map in maps.EnumerateArray())
                    {
                        asset.maps.Add(InputActionMap.FromJson(map, asset));
                    }
                }
            }
            return asset;
        }

        // "Map/Action" or just "Action" (the first map that has it).
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction found = null;
            if (slash >= 0)
            {
                InputActionMap map = FindActionMap(actionNameOrId.Substring(0, slash));
                found = map?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                foreach (InputActionMap map in maps)
                {
                    found = map.FindAction(actionNameOrId);
                    if (found != null) break;
                }
            }
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            }
            return found;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            foreach (InputActionMap map in maps)
            {
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase) || map.id == nameOrId) return map;
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException($"No action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            }
            return null;
        }

        public void Enable()
        {
            foreach (InputActionMap map in maps) map.Enable();
        }
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> actions = new List<InputAction>();

        public string name { get; private set; }

        public string id { get; private set; }

        internal static InputActionMap FromJson(JsonElement json, InputActionAsset asset)
        {
            var map = new InputActionMap
            {
                name = Text(json, "name"),
                id = Text(json, "id"),
            };

            if (json.TryGetProperty("actions", out JsonElement actions))
            {
                foreach (JsonElement action in actions.EnumerateArray())
                {
                    map.actions.Add(new InputAction(Text(action, "name"), Text(action, "id"), map));
                }
            }

            if (json.TryGetProperty("bindings", out JsonElement bindings))
            {
                InputAction.Composite composite = null;
                foreach (JsonElement binding in bindings.EnumerateArray())
                {
                    InputAction action = map.FindAction(Text(binding, "action"));
                    // A binding's processors, interactions and groups are never read, so values
                    // come out raw; Unity applies processors such as invert or scale to the bound
                    // value.
                    string path = Text(binding, "path");
                    if (Flag(binding, "isComposite"))
                    {
                        composite = new InputAction.Composite(path);
                        action?.bindings.Add(composite);
                    }
                    else if (Flag(binding, "isPartOfComposite"))
                    {
                        composite?.AddPart(Text(binding, "name"), path);
                    }
                    else
                    {
                        composite = null;
                        action?.bindings.Add(new InputAction.Single(path));
                    }
                }
            }
            return map;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            foreach (InputAction action in actions)
            {
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || action.id == actionNameOrId)
                {
                    return action;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            }
            return null;
        }

        public void Enable()
        {
            foreach (InputAction action in actions) action.Enable();
        }

        private static string Text(JsonElement json, string property)
        {
            return json.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : string.Empty;
        }

        private static bool Flag(JsonElement json, string property)
        {
            return json.TryGetProperty(property, out JsonElement value)
                && (value.ValueKind == JsonValueKind.True
                    || (value.ValueKind == JsonValueKind.String && value.GetString() == "true"));
        }
    }

    public sealed class InputAction
    {
        internal readonly List<Binding> bindings = new List<Binding>();

        internal InputAction(string name, string id, InputActionMap map)
        {
            this.name = name;
            this.id = id;
            actionMap = map;
        }

        public string name { get; }

        public string id { get; }

        public InputActionMap actionMap { get; }

        public bool enabled { get; private set; }

        // The bound control actuated the most right now, or null while nothing is.
        public InputControl activeControl
        {
            get
            {
                if (!enabled) return null;
                InputControl best = null;
                float bestMagnitude = 0f;
                foreach (Binding binding in bindings)
                {
                    foreach (InputControl control in binding.Controls())
                    {
                        float magnitude = control.EvaluateMagnitude();
                        if (magnitude > bestMagnitude)
                        {
                            best = control;
                            bestMagnitude = magnitude;
                        }
                    }
                }
                return best;
            }
        }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        // The value of the binding actuated the most (a default value while none is).
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled) return default;
            object best = null;
            float bestMagnitude = 0f;
            foreach (Binding binding in bindings)
            {
                object value = binding.Read(out float magnitude);
                if (value != null && (best == null || magnitude > bestMagnitude))
                {
                    best = value;
                    bestMagnitude = magnitude;
                }
            }
            if (best == null || bestMagnitude <= 0f) return default;
            if (best is TValue typed) return typed;
            throw new InvalidOperationException(
                $"Cannot read value of type '{typeof(TValue).Name}' from action '{actionMap?.name}/{name}' (its controls give '{best.GetType().Name}')");
        }

        // Actuated at least halfway, as a button's press point.
        public bool IsPressed()
        {
            if (!enabled) return false;
            foreach (Binding binding in bindings)
            {
                binding.Read(out float magnitude);
                // The threshold is fixed at 0.5 here; Unity takes it from the input settings'
                // default button press point, which is 0.5 unless changed.
                if (magnitude >= 0.5f) return true;
            }
            return false;
        }

        public bool WasPressedThisFrame()
        {
            if (!enabled) return false;
            foreach (Binding binding in bindings)
            {
                foreach (InputControl control in binding.Controls())
                {
                    // Only button controls count in this stub; Unity reports a press for an action
                    // whenever its bound control crosses the press point, axes and composites
                    // included.
                    if (control is ButtonControl button && button.wasPressedThisFrame) return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return actionMap == null ? name : actionMap.name + "/" + name;
        }

        // "<Keyboard>/w" and the like, against the current devices (null when absent).
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '<') return null;
            int close = path.IndexOf(">/", StringComparison.Ordinal);
            if (close < 0) return null;
            string layout = path.Substring(1, close - 1);
            string control = path.Substring(close + 2);
            // Only these four layouts resolve, to the current device alone, and "Pointer" means
            // the mouse only; Unity binds every matching device, touch included for Pointer, and
            // also resolves usages and wildcards.
            InputDevice device = layout switch
            {
                "Keyboard" => Keyboard.current,
                "Mouse" => Mouse.current,
                "Pointer" => Mouse.current,
                "Gamepad" => Gamepad.current,
                _ => null,
            };
            return device?.FindControl(control);
        }

        internal abstract class Binding
        {
            public abstract IEnumerable<InputControl> Controls();

            public abstract object Read(out float magnitude);
        }

        internal sealed class Single : Binding
        {
            private readonly string path;

            public Single(string path)
            {
                this.path = path;
            }

            public override IEnumerable<InputControl> Controls()
            {
                InputControl control = Resolve(path);
                if (control != null) yield return control;
            }

            public override object Read(out float magnitude)
            {
                InputControl control = Resolve(path);
                magnitude = control?.EvaluateMagnitude() ?? 0f;
                return control switch
                {
                    InputControl<float> axis => axis.ReadValue(),
                    InputControl<Vector2> vector => vector.ReadValue(),
                    _ => null,
                };
            }
        }

        // A "2DVector" composite: up, down, left and right parts, normalised as the digital default.
        internal sealed class Composite : Binding
        {
            private readonly string kind;
            private readonly Dictionary<string, List<string>> parts =
                new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            public Composite(string path)
            {
                int paren = path.IndexOf('(');
                // Parameters in the parentheses, such as the 2DVector mode, are dropped, so every
                // 2DVector normalises; Unity applies them, for example leaving the vector
                // unnormalised in Analog mode.
                kind = paren >= 0 ? path.Substring(0, paren) : path;
            }

            public void AddPart(string part, string path)
            {
                if (!parts.TryGetValue(part, out List<string> paths))
                {
                    paths = new List<string>();
                    parts[part] = paths;
                }
                paths.Add(path);
            }

            public override IEnumerable<InputControl> Controls()
            {
                foreach (List<string> paths in parts.Values)
                {
                    foreach (string path in paths)
                    {
                        InputControl control = Resolve(path);
                        if (control != null) yield return control;
                    }
                }
            }

            public override object Read(out float magnitude)
            {
                if (!string.Equals(kind, "2DVector", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(kind, "Dpad", StringComparison.OrdinalIgnoreCase))
                {
                    // Composites other than 2DVector and Dpad, such as 1DAxis or a button with a
                    // modifier, read as nothing here, whereas Unity evaluates them.
                    magnitude = 0f;
                    return null;
                }
                Vector2 value = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                if (value.sqrMagnitude > 0f) value = value.normalized;
                magnitude = value.magnitude;
                return value;
            }

            private float Part(string part)
            {
                float best = 0f;
                if (!parts.TryGetValue(part, out List<string> paths)) return best;
                foreach (string path in paths)
                {
                    if (Resolve(path) is InputControl control) best = Math.Max(best, control.EvaluateMagnitude());
                }
                return best;
            }
        }
    }
}
