/*
 * Offers the AI a move that splits a troop and stores half of it in the building that holds the
 * commander. Its single "General Calc" consideration scores the option only while the commander is
 * stored in that building, and the score rises as explored enemy commanders get within
 * ScaredDistance of it. The consideration also records the split size that Execute later uses, so
 * it must run before Execute.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class TroopStorageOption : PoolableAdventureOption, IReinitializable<ICommanderState, IMapEntity, ITroopState>, IAiOptionDebugDetails
    {
        /// <summary>
        /// Distance in tiles within which an enemy raises the score. At distance 0 the score is 1,
        /// and at 3 or more it is 0.
        /// </summary>
        private const float ScaredDistance = 3;
        
        private ICommonAdventureFacade _adventureFacade;
        
        private ICommanderState _commander;
        private IMapEntityResult _result;
        private IMapEntity _mapEntity;
        private string _buildingName;
        private string _troopName;
        private ITroopState _troop;
        private int _splitSize;

        public TroopStorageOption(ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }
        
        public override int InitialPoolCount => 1;

        public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, ITroopState troop)
        {
            _commander = commander;
            _mapEntity = mapEntity;
            _troop = troop;
            var blueprint = _adventureFacade.MapEntities.GetBlueprint(_mapEntity.BlueprintId);
            _troopName = troop.Id.ToString();
            // Keeps only the part of the blueprint name key after its last '/', which is used only
            // in Name.
            _buildingName = blueprint.NameKey.Split('/').Last();
        }

        protected override void InitConsiderations()
        {
            Consider("General Calc", _ =>
            {
                var uc = TakeCalculation();
                
                // Storing is only considered when the commander is in this exact building. This
                // early return also leaves _splitSize unchanged.
                if (!_commander.IsStoredInBuilding() || _commander.StoredBuildingId != _mapEntity.Id)
                {
                    uc.Score = AiUtilityScore.AlmostNever;
                    return uc;
                }
                
                var enemies = _adventureFacade.Level.GetEnemyCommandersInExploredTiles(_commander.TeamId);

                float score = 0;
                foreach (var enemy in enemies)
                {
                    // Vector2Int.Distance is the straight-line distance, so an enemy at offset (2,
                    // 2) is about 2.83 away and just inside the range.
                    var distance = Vector2Int.Distance(enemy.Position, _mapEntity.Position);
                    if (distance > ScaredDistance) { continue; }

                    // Example: an enemy 1 tile away gives (3 − 1) / 3 ≈ 0.67. Only the closest
                    // enemy counts, and with no enemies in range the score stays 0.
                    var newScore = ((ScaredDistance - distance) / ScaredDistance);
                    if (newScore > score)
                    {
                        score = newScore;
                    }
                }
                
                // Integer division, so a troop of size 7 splits off 3 and a troop of size 1 splits
                // off 0.
                _splitSize = _troop.Stats.Size / 2;
                
                uc.Score = score;
                return uc;
            });
        }

        public override Async Execute()
        {
            // Moves _splitSize units of the troop into the map entity as a new troop under the
            // building.
            _adventureFacade.Commands.SplitTroop(_troop.Id, _splitSize, _troop.FormationIndex, _mapEntity.Id, TroopParentType.MapEntity);
            return Async.MakePrecompleted();
        }
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
        /// <summary>
        /// Uses the troop id, not a display name, so debug output can tell troops apart.
        /// </summary>
        public override string Name => "Store troop " + _troopName + " ID in " + _buildingName;
        public override int Sorting => 0;
        public override int TeamId => _commander.TeamId;
    }
}
