/*
 * At each new adventure turn, invalidates (commander, region) entries for every valid commander
 * paired with each region where a valid commander stands. Valid means alive and not empty. The
 * outer loop finds those regions through IAiTerrain, and the inner loop pairs each region with all
 * valid commanders.
 */
using System;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Regions;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class RegionsWithCommandersForEachCommanderOnNewAdventureTurnPolicy : IInvalidationPolicy<(int, int)>, IDisposable
    {
        public Action<(int, int)> Invalidate { get; set; }
        public Action InvalidateAll { get; set; }
        
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IAiTerrain _aiTerrain;

        [Inject]
        public void Initialize()
        {
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
        }

        /// <summary>
        /// Valid A in region 5 and valid B in region 7 raise (A,5), (B,5), (A,7), (B,7). Two
        /// commanders in the same region raise the same pairs twice, and the work grows with the
        /// square of the commander count.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            var commanders = _adventureFacade.Commanders.All;
            foreach (var commander in commanders)
            {
                if (IsValid(commander))
                {
                    var commanderRegion = _aiTerrain.GetRegion(commander);
                    foreach (var pairedCommander in commanders)
                    {
                        if (IsValid(pairedCommander))
                        {
                            Invalidate.SafeInvoke((pairedCommander.Id, commanderRegion.Id));
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Both loops use this check, so an invalid commander neither supplies a region nor
        /// receives a pair.
        /// </summary>
        private bool IsValid(ICommanderState commander)
        {
            return !commander.GetIsEmpty() && commander.IsAlive;
        }
    }
}
