/*
 * Polls an InputSource each frame, keeps this frame's and last frame's held sets and values per
 * action, and runs the registered callbacks by input layer. Tick first spots a change of input
 * mode or gamepad and notifies listeners. It then copies the current state into the "before"
 * collections, reads every action of interest from the source again, and updates the screen
 * pointers. Last, it runs each callback whose layer is not below the current layer. Pollers query
 * the same snapshots, gated by the same layer rule, and Initialize and Dispose publish and
 * withdraw this instance through the static accessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.InputManagement.Screen;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// Reads its input source once a frame and fires the callbacks of the layers that receive input.
    /// </summary>
    public class InputManager : IInputManager, ITickable, IInitializable, IDisposable
    {
        /// <summary>
        /// Pairs a callback with the layer it was added at; there is no duplicate check, so adding
        /// the same callback twice gives two entries.
        /// </summary>
        private class Registration
        {
            public InputLevel Level;
            public IInputCallback Callback;
        }

        private readonly InputSource _injectedSource;
        private readonly ScreenInput _screen = new ScreenInput();
        /// <summary>
        /// Kept in registration order, which is also the order in which Tick runs the callbacks.
        /// </summary>
        private readonly List<Registration> _callbacks = new List<Registration>();
        /// <summary>
        /// Holds one layer per owner; registering the same owner again replaces its layer.
        /// </summary>
        private readonly Dictionary<object, InputLevel> _pollers = new Dictionary<object, InputLevel>();
        /// <summary>
        /// Held actions this frame and the frame before; IsKeyDown and IsKeyUp compare the two
        /// sets.
        /// </summary>
        private readonly HashSet<ActionReference> _heldNow = new HashSet<ActionReference>();
        private readonly HashSet<ActionReference> _heldBefore = new HashSet<ActionReference>();
        private readonly Dictionary<ActionReference, Vector2> _valuesNow = new Dictionary<ActionReference, Vector2>();
        private readonly Dictionary<ActionReference, Vector2> _valuesBefore = new Dictionary<ActionReference, Vector2>();
        /// <summary>
        /// A count per action that goes up in Tick on each frame the action turns held; actions
        /// never pressed read as 0.
        /// </summary>
        private readonly Dictionary<ActionReference, int> _pressIds = new Dictionary<ActionReference, int>();
        private InputMode _inputMode;
        private GamepadType _gamepadType;

        public InputManager([InjectOptional] InputSource source = null)
        {
            _injectedSource = source;
            _inputMode = Source.InputMode;
            _gamepadType = Source.GamepadType;
        }

        /// <summary>
        /// An injected source wins. Otherwise the shared InputSource.Current is used, and if that
        /// was set to null a new one is created and stored back.
        /// </summary>
        private InputSource Source => _injectedSource ?? InputSource.Current ?? (InputSource.Current = new InputSource());

        public IScreenInput Screen => _screen;
        public InputMode CurrentInputMode => _inputMode;
        public GamepadType CurrentGamepadType => _gamepadType;

        public InputLevel CurrentInputLevel
        {
            // Takes the highest non-global layer among all callback and poller registrations, or
            // Default when there are none. Example: callbacks at Normal and Popup plus a poller at
            // FocusedMenu give Popup, and a registration at Global is ignored.
            get
            {
                var level = InputLevel.Default;
                foreach (var registration in _callbacks)
                {
                    if (!registration.Level.IsGlobal() && registration.Level > level)
                    {
                        level = registration.Level;
                    }
                }
                foreach (var pollerLevel in _pollers.Values)
                {
                    if (!pollerLevel.IsGlobal() && pollerLevel > level)
                    {
                        level = pollerLevel;
                    }
                }
                return level;
            }
        }

        public event Action OnControlsChanged;

        public void Initialize()
        {
            // Setting the accessor also tells every registered control-change handler about this
            // manager at once.
            InputManagerStaticAccessUnsafe.Current = this;
        }

        public void Dispose()
        {
            // Clears the accessor only if no other manager has replaced this one.
            if (InputManagerStaticAccessUnsafe.Current == this)
            {
                InputManagerStaticAccessUnsafe.Current = null;
            }
        }

        public void AddInputCallback(ActionReference action, Action callback)
        {
            AddInputCallback(InputLevel.Normal, new BasicCallback(action, callback));
        }

        public void AddInputCallback(InputLevel level, ActionReference action, Action callback)
        {
            AddInputCallback(level, new BasicCallback(action, callback));
        }

        public void AddInputCallback(InputLevel level, params IInputCallback[] callbacks)
        {
            // Null arrays and null entries are skipped without error; each remaining callback is
            // added even if it is already present.
            if (callbacks == null)
            {
                return;
            }
            foreach (var callback in callbacks)
            {
                if (callback != null)
                {
                    _callbacks.Add(new Registration { Level = level, Callback = callback });
                }
            }
        }

        public void RegisterAsButtonPoller(object owner, InputLevel level = InputLevel.Normal)
        {
            if (owner != null)
            {
                _pollers[owner] = level;
            }
        }

        public void Unregister(object owner)
        {
            if (owner == null)
            {
                return;
            }
            // Matches each callback's Owner by reference; for BasicCallback and ClickAxisCallback
            // this is the handler delegate's Target, so a handler with a null Target is never
            // removed here.
            _callbacks.RemoveAll(r => ReferenceEquals(r.Callback.Owner, owner));
            _pollers.Remove(owner);
        }

        public void UnregisterAll()
        {
            _callbacks.Clear();
            _pollers.Clear();
        }

        /// <summary>
        /// True only on the frame the action becomes held, and false for any owner that may not
        /// poll.
        /// </summary>
        public bool IsKeyDown(object owner, ActionReference action) => CanPoll(owner) && _heldNow.Contains(action) && !_heldBefore.Contains(action);

        public bool IsKeyUp(object owner, ActionReference action) => CanPoll(owner) && !_heldNow.Contains(action) && _heldBefore.Contains(action);

        public bool IsKeyHeld(object owner, ActionReference action) => CanPoll(owner) && _heldNow.Contains(action);

        /// <summary>
        /// Reads only the x component of the stored value.
        /// </summary>
        public float GetAxis(object owner, ActionReference action) => CanPoll(owner) ? ValueOf(_valuesNow, action).x : 0f;

        public Vector2 GetStick(object owner, ActionReference action) => CanPoll(owner) ? ValueOf(_valuesNow, action) : Vector2.zero;

        /// <summary>
        /// Not gated by owner or layer.
        /// </summary>
        public int GetKeyPressId(ActionReference action) => _pressIds.TryGetValue(action, out var id) ? id : 0;

        public bool IsShiftHeld() => Source.ShiftHeld;

        public bool IsOSFunctionHeld() => Source.OSFunctionHeld;

        public string GetMappedButtonName(ActionReference action, bool withBrackets = true)
        {
            string name = Source.GetButtonName(action);
            // Example: with no stored name, an identifier "a/b" gives "b", or "[b]" with brackets.
            return withBrackets ? "[" + name + "]" : name;
        }

        /// <summary>Reads the source and fires what this frame's input causes.</summary>
        public void Tick()
        {
            var source = Source;

            // Compares against the last stored mode and gamepad so that listeners fire once per
            // change, not every frame.
            if (source.InputMode != _inputMode || source.GamepadType != _gamepadType)
            {
                _inputMode = source.InputMode;
                _gamepadType = source.GamepadType;
                OnControlsChanged?.Invoke();
                InputManagerStaticAccessUnsafe.NotifyControlsChanged(this);
            }

            // Last frame's state must be copied before the source is read again, or the down and
            // up edges would be lost.
            _heldBefore.Clear();
            _heldBefore.UnionWith(_heldNow);
            _valuesBefore.Clear();
            foreach (var pair in _valuesNow)
            {
                _valuesBefore[pair.Key] = pair.Value;
            }

            // Samples every callback's action, anything held last frame (so a release is still
            // seen after its callback was removed), and every action declared in InputActions.
            var actions = new HashSet<ActionReference>(_callbacks.Select(r => r.Callback.Action));
            actions.UnionWith(_heldBefore);
            actions.UnionWith(_knownActions);
            _heldNow.Clear();
            _valuesNow.Clear();
            foreach (var action in actions)
            {
                if (source.IsHeld(action))
                {
                    _heldNow.Add(action);
                    if (!_heldBefore.Contains(action))
                    {
                        // A press is counted only on the frame an action turns held, so holding it
                        // does not raise the count.
                        _pressIds[action] = GetKeyPressId(action) + 1;
                    }
                }
                // Stores a value for every sampled action, held or not.
                _valuesNow[action] = source.GetValue(action);
            }

            _screen.Update(source, Time.unscaledTime);

            // Computed once before dispatch, so callbacks that register or unregister during this
            // pass do not change which layers run.
            var current = CurrentInputLevel;
            // Iterates over a copy because callbacks may change the list while they run.
            foreach (var registration in _callbacks.ToArray())
            {
                // Skips callbacks below the current layer unless their layer is global. Example:
                // while a Popup registration exists, Normal callbacks are skipped but Global ones
                // still run.
                if (registration.Level < current && !registration.Level.IsGlobal())
                {
                    continue;
                }
                // A registration removed by an earlier callback in this same pass is not run.
                if (!_callbacks.Contains(registration))
                {
                    continue;
                }
                var action = registration.Callback.Action;
                registration.Callback.Process(
                    _heldBefore.Contains(action),
                    _heldNow.Contains(action),
                    ValueOf(_valuesNow, action),
                    ValueOf(_valuesBefore, action));
            }
        }

        /// <summary>
        /// Built once for the type, from reflection over InputActions.
        /// </summary>
        private static readonly ActionReference[] _knownActions = KnownActions().ToArray();

        /// <summary>
        /// Yields the value of each public ActionReference field of each nested type of
        /// InputActions, read as a static field.
        /// </summary>
        private static IEnumerable<ActionReference> KnownActions()
        {
            foreach (var group in typeof(InputActions).GetNestedTypes())
            {
                foreach (var field in group.GetFields())
                {
                    if (field.FieldType == typeof(ActionReference))
                    {
                        yield return (ActionReference)field.GetValue(null);
                    }
                }
            }
        }

        /// <summary>
        /// An owner may poll only after RegisterAsButtonPoller, and only while its layer is global
        /// or at least the current layer.
        /// </summary>
        private bool CanPoll(object owner)
        {
            if (owner == null || !_pollers.TryGetValue(owner, out var level))
            {
                return false;
            }
            return level.IsGlobal() || level >= CurrentInputLevel;
        }

        /// <summary>
        /// Actions that are missing read as zero.
        /// </summary>
        private static Vector2 ValueOf(Dictionary<ActionReference, Vector2> values, ActionReference action)
        {
            return values.TryGetValue(action, out var value) ? value : Vector2.zero;
        }
    }
}
