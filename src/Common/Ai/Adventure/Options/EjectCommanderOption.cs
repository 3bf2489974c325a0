/*
 * Offers the AI a pooled option to eject a stored commander from a map entity through the
 * adventure facade's commands. Reinitialize must run before use: it sets the commander and entity
 * and caches a short building name for debug output. CanExecute, Execute, Name and TeamId all read
 * those fields. The option scores AlmostNever with rank 20, and Dispose clears the fields so a
 * pooled instance keeps no references.
 */
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class EjectCommanderOption : PoolableAdventureOption, IReinitializable<ICommanderState, IMapEntity>, IAiOptionDebugDetails
    {
        private readonly ICommonAdventureFacade _adventureFacade;
        
        private ICommanderState _commander;
        private IMapEntity _mapEntity;
        /// <summary>
        /// Holds the last segment of the blueprint's name key after splitting on '/'; for example
        /// "buildings/mine" gives "mine". It is read only by Name.
        /// </summary>
        private string _buildingName;

        public EjectCommanderOption( ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }

        public override int InitialPoolCount => 1;

        public override bool CanExecute
        {
            get
            {
                // All three checks must pass: the facade allows ejecting from this entity, the
                // entity has a commander storage component, and the commander stored there is the
                // one this option was set up for.
                if (!_adventureFacade.Commands.CanEjectCommander(_mapEntity.Id).success)
                {
                    return false;
                }

                if (!_mapEntity.TryGetComponent<ICommanderStorageComponent>(out var commanderStorageComponent))
                {
                    return false;
                }

                if (commanderStorageComponent.StoredCommanderId != _commander.Id)
                {
                    return false;
                }

                return true;
            }
        }

        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity)
        {
            _commander = commander;
            _mapEntity = mapEntity;
            // Split always returns at least one element, so Last has something to return; a key
            // with no '/' is kept whole.
            _buildingName = _adventureFacade.MapEntities.GetBlueprint(_mapEntity.BlueprintId).NameKey.Split('/').Last();
        }

        protected override void InitConsiderations()
        {
            Consider("Eject commander", _ =>
            {
                var calculation = TakeCalculation();
                calculation.Score = AiUtilityScore.AlmostNever;
                // Rank 20 goes with the low score, while the exhaust option uses rank 10 for the
                // same score.
                calculation.Rank = 20;
                return calculation;
            });
        }

        public override Async Execute()
        {
            _adventureFacade.Commands.EjectCommander(_mapEntity.Id);
            return Async.MakePrecompleted();
        }

        public override void Dispose()
        {
            _commander = null;
            _mapEntity = null;
            _buildingName = null;
        }

        public override int Sorting => 0;
        public override string Name => "Eject wielder from " + _buildingName;
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
        public override byte Icon => AiDebuggerIcon.wielderEjectFromBuilding;
        public override int TeamId => _commander.TeamId;
    }
}
