/*
 * Calls InvalidateAll whenever the commander reasoner or the battle troop reasoner starts a think
 * pass, so whoever assigned that callback is told before each new battle think loop. Zenject
 * injects both event sources by id and then calls Initialize to subscribe, and Dispose removes
 * both handlers.
 */
using System;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class AiBeforeNewBattleThinkLoopPolicy : IInvalidationPolicy, IDisposable
    {
        [Inject(Id = "ai_commander_reasoner")] private IAiReasonerEvents _commanderReasonerEvents;
        [Inject(Id = "ai_battle_troop_reasoner")] private IAiReasonerEvents _troopReasonerEvents;
        public System.Action InvalidateAll { get; set; }

        [Inject]
        public void Initialize()
        {
            _troopReasonerEvents.OnThinkStart += HandleThinkStart;
            _commanderReasonerEvents.OnThinkStart += HandleThinkStart;
        }

        /// <summary>
        /// Unsubscribing matters because each event keeps a reference to this policy for as long as
        /// the handler stays attached.
        /// </summary>
        public void Dispose()
        {
            _troopReasonerEvents.OnThinkStart -= HandleThinkStart;
            _commanderReasonerEvents.OnThinkStart -= HandleThinkStart;
        }

        private void HandleThinkStart()
        {
            InvalidateAll.SafeInvoke();
        }
    }
}
