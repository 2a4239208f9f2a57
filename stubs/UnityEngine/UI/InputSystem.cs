// Stand-in for the Input System package: Mouse.current and input actions built in code (maps,
// assets, bindings by control path, the 2DVector composite), read from the stand-in's input state.
// Each frame, after its fixed steps and before Update (the package's default update mode), enabled
// actions update their value and raise performed and canceled: a button when a bound key goes down
// (performed) or up (canceled); a value action when it leaves zero or changes (performed) or
// returns to zero (canceled).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public sealed class Vector2Control
    {
        public Vector2 ReadValue() => InputState.mousePosition;
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class Mouse
    {
        /// <summary>
        /// Never null in this stub, unlike the Input System, where Mouse.current is null when no
        /// mouse is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public enum InputActionType { Value, Button }

    public sealed class InputAction
    {
        /// <summary>
        /// This context carries nothing in this stub, while the Input System's CallbackContext
        /// gives the action, its phase and ReadValue, so callbacks here can only react to being
        /// raised.
        /// </summary>
        public struct CallbackContext { }

        /// <summary>Adds the parts of a composite binding ("Up", "Down", "Left", "Right" for 2DVector).</summary>
        public struct CompositeSyntax
        {
            internal Binding binding;
            public CompositeSyntax With(string name, string binding)
            {
                this.binding.parts[name] = KeyOf(binding);
                return this;
            }
        }

        internal sealed class Binding
        {
            public string key;                                  // a single control, by KeyCode name
            public Dictionary<string, string> parts;            // a 2DVector composite
        }

        internal static readonly List<InputAction> s_Enabled = new();

        readonly List<Binding> _bindings = new();
        internal Vector2 _value;
        Vector2 _raw;   // the bound controls as last read

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) AddBinding(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed, canceled;

        public void AddBinding(string path) => _bindings.Add(new Binding { key = KeyOf(path) });
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            // Only the 2DVector composite exists in this stub, and any other composite throws
            // NotSupportedException, while the Input System also offers composites such as 1DAxis
            // and button-with-modifier.
            if (composite != "2DVector") throw new NotSupportedException("Composite " + composite);
            var b = new Binding { parts = new Dictionary<string, string>() };
            _bindings.Add(b);
            return new CompositeSyntax { binding = b };
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            s_Enabled.Add(this);
            // A button already held when enabled needs a fresh press; a value action reports its state.
            _value = Vector2.zero;
            _raw = type == InputActionType.Button ? Read() : Vector2.zero;
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            s_Enabled.Remove(this);
            bool wasActive = _value != Vector2.zero;
            _value = Vector2.zero;
            if (wasActive) Raise(canceled);
        }

        /// <summary>Disabled without callbacks (StandIn.Reset).</summary>
        internal void Forget() { enabled = false; _value = _raw = Vector2.zero; }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)_value;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)(IsVector ? _value.magnitude : _value.x);
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}'");
        }

        bool IsVector => _bindings.Any(b => b.parts != null);

        /// <summary>Reads the bound controls and raises the callbacks for the change.</summary>
        internal void Update()
        {
            Vector2 old = _value, raw = Read();
            bool pressed = raw != Vector2.zero && (_raw == Vector2.zero || old != Vector2.zero);
            _value = type == InputActionType.Value || pressed ? raw : Vector2.zero;
            _raw = raw;
            if (_value == old) return;
            if (old == Vector2.zero) Raise(performed);
            else if (_value == Vector2.zero) Raise(canceled);
            else if (type == InputActionType.Value) Raise(performed);
        }

        Vector2 Read()
        {
            Vector2 v = default;
            foreach (var b in _bindings)
            {
                if (b.parts == null)
                {
                    if (Held(b.key)) v.x = 1f;
                    continue;
                }
                var c = new Vector2((Part(b, "Right") ? 1f : 0f) - (Part(b, "Left") ? 1f : 0f), (Part(b, "Up") ? 1f : 0f) - (Part(b, "Down") ? 1f : 0f));
                if (c.sqrMagnitude > v.sqrMagnitude) v = c.normalized;
            }
            return v;
        }
        static bool Part(Binding b, string part) => b.parts.TryGetValue(part, out var key) && Held(key);
        static bool Held(string key) => key != null && InputState.Held(key);

        void Raise(Action<CallbackContext> callback)
        {
            try { callback?.Invoke(new CallbackContext()); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>The stand-in key name of a control path: "&lt;Keyboard&gt;/w" is "W", "&lt;Mouse&gt;/leftButton" is "Mouse0".</summary>
        static string KeyOf(string path)
        {
            int slash = path.IndexOf('/');
            string device = path.Substring(0, slash), control = path.Substring(slash + 1);
            if (device == "<Mouse>")
                return control switch { "leftButton" => "Mouse0", "rightButton" => "Mouse1", "middleButton" => "Mouse2", _ => null };
            if (device != "<Keyboard>") return null;
            if (control.Length == 1 && char.IsDigit(control[0])) return "Alpha" + control;
            return control switch
            {
                "enter" => "Return",
                "leftCtrl" => "LeftControl",
                "rightCtrl" => "RightControl",
                _ => char.ToUpperInvariant(control[0]) + control.Substring(1),
            };
        }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> _actions = new();

        public InputActionMap(string name) { this.name = name; }
        public string name { get; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var a = new InputAction(name, type, binding);
            _actions.Add(a);
            return a;
        }
        public void Enable() { foreach (var a in _actions) a.Enable(); }
        public void Disable() { foreach (var a in _actions) a.Disable(); }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> _maps = new();

        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap(name);
            _maps.Add(m);
            return m;
        }
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only the map's name matches here, ignoring case, while the Input System's
            // FindActionMap also accepts a map's id.
            var m = _maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (m == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            return m;
        }
        public void Enable() { foreach (var m in _maps) m.Enable(); }
        public void Disable() { foreach (var m in _maps) m.Disable(); }
    }
}

namespace UnityEngine
{
    internal static partial class Engine
    {
        static partial void InputUpdate()
        {
            foreach (var a in InputAction.s_Enabled.ToList())
                if (a.enabled) a.Update();
        }

        static partial void ResetInput()
        {
            foreach (var a in InputAction.s_Enabled) a.Forget();
            InputAction.s_Enabled.Clear();
        }
    }
}
