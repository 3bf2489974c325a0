/*
 * Lets a callback-based state be registered through an extension method; it forwards to
 * StateMachine's own RegisterState, which C# prefers over the extension.
 */
using System;

namespace Fennelia.Utilities
{
    public static class StateMachineExtensions
    {
        public static void RegisterState<T>(this StateMachine<T> stateMachine, T stateType, Action onEnter = null, Action onUpdate = null, Action onExit = null)
        {
            stateMachine.RegisterState(stateType, onEnter, onUpdate, onExit);
        }
    }
}
