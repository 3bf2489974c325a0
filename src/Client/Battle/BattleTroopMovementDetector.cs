/*
 * Forwards troop movement to whoever is subscribed to OnTroopStepped; a death is sent as a step
 * from the troop's position to a sentinel position.
 */
using System;
using SongsOfConquest.Client.Adventure.Commander;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    public class BattleTroopMovementDetector : IBattleTroopMovementDetector, IDisposable
    {
        /// <summary>
        /// Sentinel target for deaths, int.MinValue on both axes, so subscribers can tell a death
        /// from a real step.
        /// </summary>
        private static Vector2Int deadPosition = new Vector2Int(int.MinValue, int.MinValue);
        
        public void SignalTroopDead(int id, Vector2Int position)
        {
            OnTroopStepped?.Invoke(new StepPayload
            {
                id = id,
                from = position,
                to = deadPosition
            });
        }

        public void SignalTroopStepped(int id, Vector2Int from, Vector2Int to)
        {
            OnTroopStepped?.Invoke(new StepPayload
            {
                id = id,
                from = from,
                to = to
            });
        }
        public Action<StepPayload> OnTroopStepped { get; set; }
        public void Dispose()
        {
            // Dropping the delegate releases all subscribers, so later signals reach no one.
            OnTroopStepped = null;
        }
    }
}
