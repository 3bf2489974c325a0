/*
 * Clears every cached AI input whenever any of the three reasoners (scripted team, team or
 * commander) begins a think pass, so each pass starts from fresh data. Zenject fills the three
 * fields before it calls Initialize, which then hooks the same handler to all three events.
 */
using System;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class AiBeforeNewAdventureThinkLoopPolicy : IInvalidationPolicy, IDisposable
    {
        public Action InvalidateAll { get; set; }

        [Inject(Id = "ai_scripted_team_reasoner")]
        private IAiReasonerEvents _scriptedReasonerEvents;
        
        [Inject(Id = "ai_team_reasoner")]
        private IAiReasonerEvents _teamReasonerEvents;
        
        [Inject(Id = "ai_commander_reasoner")]
        private IAiReasonerEvents _commanderReasonerEvents;
        
        [Inject]
        public void Initialize()
        {
            _scriptedReasonerEvents.OnThinkStart += HandleThinkStart;
            _teamReasonerEvents.OnThinkStart += HandleThinkStart;
            _commanderReasonerEvents.OnThinkStart += HandleThinkStart;
        }

        /// <summary>
        /// Detaches the handler from all three events, matching Initialize, so a disposed policy no
        /// longer invalidates the cache.
        /// </summary>
        public void Dispose()
        {
            _scriptedReasonerEvents.OnThinkStart -= HandleThinkStart;
            _teamReasonerEvents.OnThinkStart -= HandleThinkStart;
            _commanderReasonerEvents.OnThinkStart -= HandleThinkStart;
        }

        private void HandleThinkStart()
        {
            InvalidateAll.SafeInvoke();
        }
    }
}
