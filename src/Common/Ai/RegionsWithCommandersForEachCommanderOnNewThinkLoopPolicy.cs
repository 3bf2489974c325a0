/*
 * At the start of each team reasoner think pass, invalidates (commander, region) entries for every
 * valid commander against each region that holds a valid commander, and against each neighbour of
 * those regions. Only the team reasoner's OnThinkStart is used, so the scripted and commander
 * reasoners do not trigger it. Validity (alive and not empty) decides both which regions are
 * chosen and which commanders are paired with them.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class RegionsWithCommandersForEachCommanderOnNewThinkLoopPolicy : IInvalidationPolicy<(int, int)>, IDisposable
    {
        public Action<(int, int)> Invalidate { get; set; }
        public Action InvalidateAll { get; set; }

        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IAiTerrain _aiTerrain;
        [Inject(Id = "ai_team_reasoner")] private IAiReasonerEvents _reasonerEvents;

        [Inject]
        public void Initialize()
        {
            _reasonerEvents.OnThinkStart += HandleThinkStart;
        }

        public void Dispose()
        {
            _reasonerEvents.OnThinkStart -= HandleThinkStart;
        }

        /// <summary>
        /// Example: valid A in region 5 with neighbours 6 and 7, and valid B in region 9 with
        /// neighbour 5. Both commanders are paired with 5, 6 and 7, then with 9 and with 5 again. A
        /// region is invalidated once for every valid commander standing in or next to it.
        /// </summary>
        private void HandleThinkStart()
        {
            var commanders = _adventureFacade.Commanders.All;
            foreach (var commander in commanders)
            {
                if (IsValid(commander))
                {
                    var commanderRegion = _aiTerrain.GetRegion(commander);
                    InvalidateFor(commanders, commanderRegion);
                    
                    foreach (var neighbour in commanderRegion.Neighbours)
                    {
                        InvalidateFor(commanders, neighbour);
                    }
                }
            }
        }

        private bool IsValid(ICommanderState commander)
        {
            return !commander.GetIsEmpty() && commander.IsAlive;
        }
        
        /// <summary>
        /// Called once per region. The same commanders collection is passed in, so the outer and
        /// inner loops walk the same set.
        /// </summary>
        private void InvalidateFor(IEnumerable<ICommanderState> commanders, IRegion<AdventureRegionData> region)
        {
            foreach (var commander in commanders)
            {
                if (IsValid(commander))
                {
                    Invalidate.SafeInvoke((commander.Id, region.Id));
                }
            }
        }
    }
}
