/*
 * Adventure-map version of GenericBacteria that supplies the three facade-backed values the base
 * asks for. Unique ids come from the adventure facade. The team id comes from its bacteria
 * registry for the registered owner. The current round comes from the team turn order.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Server.Bacterias
{
    public class GenericAdventureBacteria : GenericBacteria
    {
        private IServerAdventureFacade _adventureFacade;

        public GenericAdventureBacteria(List<BacteriaModifierData> modifierData, IServerAdventureFacade adventureFacade,
            GenericBacteriaCustomEffectData customEffectData) : base(modifierData, customEffectData)
        {
            _adventureFacade = adventureFacade;
        }
        
        protected override int GetUniqueId()
        {
            return _adventureFacade.GenerateUniqueId();
        }

        protected override int GetTeamIdForOwner()
        {
            // Bacterias is reached through the ICommonAdventureFacade view of the facade.
            return ((ICommonAdventureFacade)_adventureFacade).Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }

        protected override int GetCurrentRoundNumber()
        {
            return _adventureFacade.Teams.CurrentRound;
        }
    }
}
