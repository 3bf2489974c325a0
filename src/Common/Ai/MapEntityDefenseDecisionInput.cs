/*
 * Builds defense data for a pair of team id and map entity id by resolving both ids and passing
 * them to the adventure decision input's defense check. Data also exposes whichever of the inside
 * and outside threats has the larger threat value.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class
        MapEntityDefenseDecisionInput : AbstractDecisionInputCache<(int teamId, int mapEntityId), MapEntityDefenseDecisionInput.Data>
    {
        public class Data
        {
            public DefenseData Defense { get; }
            /// <summary>
            /// The comparison is a strict greater-than, so when the inside and outside threat
            /// values are equal, the outside threat is returned.
            /// </summary>
            public ThreatLevelPayload HighestThreat => Defense.Inside.Threat.threatValue > Defense.Outside.Threat.threatValue ? 
                 Defense.Inside.Threat : Defense.Outside.Threat;
            public Data(DefenseData defense)
            {
                Defense = defense;
            }
        }
      
        [Inject] private AdventureDecisionInput _decisionInput;

        public MapEntityDefenseDecisionInput(List<IInvalidationPolicy<(int teamId, int mapEntityId)>> keyPolicies,
            List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        protected override Data Create((int teamId, int mapEntityId) key)
        {
            var mapEntity = AdventureFacade.MapEntities.Get(key.mapEntityId);
            var commander =  AdventureFacade.Commanders.Get(key.teamId);    
            
            return new Data(_decisionInput.CheckDefense(mapEntity, commander));
        }
    }
}
