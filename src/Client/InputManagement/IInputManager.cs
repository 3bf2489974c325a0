using System;
using SongsOfConquest.Client.InputManagement.Screen;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    /// <summary>
    /// The game's input: callbacks registered per action and layer, pollers that ask for button
    /// and axis states, the screen pointers, and the current device.
    /// </summary>
    public interface IInputManager
    {
        IScreenInput Screen { get; }
        InputMode CurrentInputMode { get; }
        InputLevel CurrentInputLevel { get; }
        GamepadType CurrentGamepadType { get; }

        /// <summary>Raised when the input mode or gamepad changes.</summary>
        event Action OnControlsChanged;

        /// <summary>Calls the callback when the action is pressed, at the gameplay layer.</summary>
        void AddInputCallback(ActionReference action, Action callback);

        void AddInputCallback(InputLevel level, ActionReference action, Action callback);

        void AddInputCallback(InputLevel level, params IInputCallback[] callbacks);

        /// <summary>Lets the owner poll button and axis states while its layer receives input.</summary>
        void RegisterAsButtonPoller(object owner, InputLevel level = InputLevel.Normal);

        /// <summary>Removes the owner's callbacks and its poller registration.</summary>
        void Unregister(object owner);

        void UnregisterAll();

        bool IsKeyDown(object owner, ActionReference action);
        bool IsKeyUp(object owner, ActionReference action);
        bool IsKeyHeld(object owner, ActionReference action);
        float GetAxis(object owner, ActionReference action);
        Vector2 GetStick(object owner, ActionReference action);

        /// <summary>The count of presses of the action so far, to tell one press from the next.</summary>
        int GetKeyPressId(ActionReference action);

        bool IsShiftHeld();
        bool IsOSFunctionHeld();

        /// <summary>The name of the key or button bound to the action, bracketed unless asked not to.</summary>
        string GetMappedButtonName(ActionReference action, bool withBrackets = true);
    }
}
