/*
 * Passes commander step notices to one settable callback, packing the id and the from and to tiles
 * into a StepPayload. Dispose drops the callback.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander
{
    public class CommanderMovementDetector : ICommanderMovementDetector
    {
        public void SignalCommanderStepped(int id, Vector2Int from, Vector2Int to)
        {
            OnCommanderStepped?.Invoke(
                new StepPayload() { id = id, from = from, to = to }
            );
        }

        public Action<StepPayload> OnCommanderStepped
        {
            get;
            set;
        }

        public void Dispose()
        {
            OnCommanderStepped = null;
        }
    }
}
