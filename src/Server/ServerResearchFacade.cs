using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Server
{
    /// <summary>
    /// Server binding of the shared research logic; only the server creates new research states.
    /// A created state is not added here: the command that bought it adds it on every peer.
    /// </summary>
    public class ServerResearchFacade : ResearchFacade, IServerResearchFacade, IResearchFacade
    {
        public ServerResearchFacade(IResearchLookup lookup
            , IResearchProvider provider) : base(lookup, provider)
        {
        }

        public IResearchState Create(ResearchTypes type, int teamId, AdventureMapEntities requiredMapEntity, int requiredMapEntityId)
        {
            var definition = _lookup.GetDefinition(type);
            var state = new ResearchState(_provider.GenerateUniqueId(), definition.Scope, type)
            {
                OwnerId = teamId,
                RequiredMapEntity = requiredMapEntity,
                RequiredMapEntityId = requiredMapEntityId
            };

            // Each effect of the research gets its own id, like the effects of artifacts and map
            // entities.
            foreach (var bacteriaDef in definition.Bacterias)
            {
                state.Bacterias.Add(new BacteriaReference(_provider.GenerateUniqueId(),
                    bacteriaDef.BacteriaType,
                    new BacteriaDuration(bacteriaDef.DurationType, bacteriaDef.DurationLength),
                    new BacteriaCasterInformation { ScalingLevel = state.Level },
                    -1,
                    SpellTargetType.Empty));
            }

            return state;
        }
    }
}
