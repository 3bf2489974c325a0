/*
 * Splits half of a troop off into the commander's army while the commander is stored inside a
 * building, as a pooled AI option. Reinitialize records the commander, building, troop and the
 * troop's index, plus display names. The single consideration discards the option unless the
 * commander is stored in this building and no enemy commander on explored tiles is within 4 tiles.
 * Otherwise it sets the split size and scores Rarely, scaled down by troop index. Execute uses the
 * split size from scoring, so scoring must run after Reinitialize and before Execute.
 */
using System.Linq;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Ai;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class TroopStorageEjectOption : PoolableAdventureOption, 
        IReinitializable<ICommanderState, IMapEntity, ITroopState, int>, IAiOptionDebugDetails
    {
        /// <summary>
        /// Straight-line tile distance below which a nearby enemy commander discards the option;
        /// for example, an enemy offset by (3,3) is about 4.24 away and does not count.
        /// </summary>
        const float ScaredDistance = 4f;

        private ICommonAdventureFacade _adventureFacade;
        private ICommanderState _commander;
        private IMapEntityResult _result;
        private IMapEntity _mapEntity;
        private string _buildingName;
        private string _troopName;
        private ITroopState _troop;

        private int _splitSize;
        private int _troopIndex;
        
        public TroopStorageEjectOption(ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }
        
        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, ITroopState troop,
            int troopIndex)
        {
            _commander = commander;
            _mapEntity = mapEntity;
            _troop = troop;
            _troopIndex = troopIndex;

            var mapEntityBlueprint = _adventureFacade.MapEntities.GetBlueprint(_mapEntity.BlueprintId);
            // The troop's display name is its id as text.
            _troopName = troop.Id.ToString();
            _buildingName = mapEntityBlueprint.NameKey.Split('/').Last();
        }

        protected override void InitConsiderations()
        {
            Consider("General Calc", _ => {

                if (!_commander.IsStoredInBuilding() || _commander.StoredBuildingId != _mapEntity.Id)
                {
                    return UtilityCalculation.ThrowAway;
                }

                foreach (var enemyCommander in _adventureFacade.Level.GetEnemyCommandersInExploredTiles(_commander.TeamId))
                {
                    if (Vector2Int.Distance(enemyCommander.Position, _mapEntity.Position) < ScaredDistance)
                    {
                        return UtilityCalculation.ThrowAway;
                    }
                }

                // Integer halving, so a troop of size 7 splits off 3.
                _splitSize = _troop.Stats.Size / 2;

                // Index 0 gives 1, index 1 gives 0.75, index 2 gives 0.5, index 3 gives 0.25, and
                // index 4 or more gives 0.
                var troopIndexMultiplier = Mathf.Clamp01(1 - _troopIndex / 4f);

                var rtn = TakeCalculation();
                rtn.Score = (float)(AiUtilityScore.Rarely * troopIndexMultiplier);
                return rtn;
            });
        }

        public override Async Execute()
        {
            // Splits _splitSize off the troop into the commander's army at the troop's formation
            // index, and the request completes synchronously.
            _adventureFacade.Commands.SplitTroop(_troop.Id, _splitSize, _troop.FormationIndex,
                _commander.Id, TroopParentType.Commander);
            return Async.MakePrecompleted();
        }

        public override string Name =>
            "Eject troop " + (_troopName) + " ID from "  + _buildingName;

        public override int TeamId => _commander.TeamId;
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
    }
}
