/*
 * A pooled AI option that sells one building, usable only when the building is a small wood or
 * stone generator. Reinitialize must run before scoring or execution. It caches the team, the
 * building, its level, display name, building type and parent town, and it takes a pooled
 * AiSellBuildingAction. The considerations return ThrowAway unless the parent holds at least two
 * enabled buildings of that type and the team's income of that resource stays at or above a
 * map-width threshold after losing this building's output. When every check passes, the option
 * scores a flat 1. Reset clears the cached references so the instance can return to the pool.
 */
using System;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using UnityEngine;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class SellBuildingOption : PoolableAdventureOption, IReinitializable<Gamestate.ITeamState, IMapEntity>, IAiOptionDebugDetails
    {
        private readonly Common.Gamestate.ICommonAdventureFacade _adventureFacade;
        private readonly Common.Adventure.IConvertTownTable _convertTownTable;

        private Common.Gamestate.ITeamState _team;
        private IMapEntity _townOrSettlement;
        private IMapEntity _buildingToSell;
        private Common.Adventure.ConvertTownBuildingType _buildingType;
        /// <summary>
        /// One-based level, used to index the generator's per-level income list.
        /// </summary>
        private int _currentLevel;
        private string _buildingName;

        private AiSellBuildingAction _sellBuildingAction;
        
        public SellBuildingOption(Common.Gamestate.ICommonAdventureFacade adventureFacade, Common.Adventure.IConvertTownTable convertTownTable)
        {
            _adventureFacade = adventureFacade;
            _convertTownTable = convertTownTable;
        }

        public override bool CanExecute => _adventureFacade.Commands.CanSellBuilding(_buildingToSell.Id);

        public override int InitialPoolCount => 16;
        
        /// <summary>
        /// Fills every cached field from the building. It must run before CanExecute, Name, TeamId
        /// or Position, all of which dereference _buildingToSell.
        /// </summary>
        public void Reinitialize(Gamestate.ITeamState team, IMapEntity buildingToSell)
        {
            _team = team;
            _buildingToSell = buildingToSell;
            var detailsFromId = _adventureFacade.MapEntities.GetDetailsFromId(_buildingToSell.Id);
            _currentLevel = detailsFromId.CurrentLevel;
            // Keeps only the last '/'-separated segment of the name key, so a key "a/b" yields
            // "b". Name uses this segment.
            _buildingName = detailsFromId.Description.NameKey.Split('/').Last();
            // When the building has no adventure map entity, _buildingType keeps its previous
            // value, which is Town after Reset.
            if(_buildingToSell.TryGetAdventureMapEntity(out var aEntity))
                _buildingType = _convertTownTable.GetBuildingType(aEntity);
            _townOrSettlement =  _adventureFacade.MapEntities.GetParentEntity(_buildingToSell);

            _sellBuildingAction = AiPool.Action.Take<AiSellBuildingAction>();
            _sellBuildingAction.Reinitialize(_buildingToSell);
        }

        /// <summary>
        /// Resets _buildingType to Town, which the "Basic income generator" consideration answers
        /// with ThrowAway.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _sellBuildingAction = null;
            
            _team = null;
            _townOrSettlement = null;
            _buildingToSell = null;
            _buildingType = Common.Adventure.ConvertTownBuildingType.Town;
            _buildingName = null;
        }

        protected override void InitConsiderations()
        {
            Consider("Basic income generator", _ =>
            {
                return _buildingType is Common.Adventure.ConvertTownBuildingType.SmallWoodGenerator1
                    or Common.Adventure.ConvertTownBuildingType.SmallStoneGenerator1 ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
            });
            
            // Counts enabled children of the parent town that have a building component and map to
            // the same building type, this one included. Fewer than 2 returns ThrowAway, so the
            // last building of its kind is never offered for sale.
            Consider("More than one of type", input =>
            {
                var count = 0;
                foreach (var child in input.AdventureFacade.MapEntities.GetChildEntities(_townOrSettlement.Id).Where(c => c.IsEnabled))
                {
                    if (child.TryGetComponent<Entities.Adventure.IIsBuildingComponent>(out _)
                        && child.TryGetAdventureMapEntity(out var aEntity)
                        && _convertTownTable.GetBuildingType(aEntity) == _buildingType)
                    {
                        count++;
                    }
                }
                if(count < 2)
                    return UtilityCalculation.ThrowAway;
                
                return UtilityCalculation.Indifferent;
            });
            
            Consider("Produces enough for map size", input =>
            {
                var count = 0;
                // Reads the team's total income of the matching resource. Any other building type
                // throws ArgumentOutOfRangeException.
                switch (_buildingType)
                {
                    case Common.Adventure.ConvertTownBuildingType.SmallWoodGenerator1:
                        count = input.AdventureFacade.Teams.GetIncome(_team.Id, Common.Economy.ResourceType.Wood).Amount;
                        break;
                    case Common.Adventure.ConvertTownBuildingType.SmallStoneGenerator1:
                        count = _adventureFacade.Teams.GetIncome(_team.Id, Common.Economy.ResourceType.Stone).Amount;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                var mapSize = 0;
                var mapWidth = input.AdventureFacade.Level.Width;
        
                // The threshold depends on map width: under 100 gives 4, under 150 gives 6, under
                // 200 gives 8, and 200 or more gives 10.
                if (mapWidth < 100)
                    mapSize = 4;
                else if (mapWidth < 150)
                    mapSize = 6;
                else if (mapWidth < 200)
                    mapSize = 8;
                else
                    mapSize = 10;
            
                if (count <= mapSize)
                    return UtilityCalculation.ThrowAway;

                // A generator without an income component logs an error and returns ThrowAway
                // rather than failing.
                if (!_buildingToSell.TryGetComponent<IIncomeGeneratorComponent>(out var generatorComponent))
                {
                    UnityEngine.Debug.LogError($"{_buildingType} missing income generator component!");
                    return UtilityCalculation.ThrowAway;
                }

                var incomeRate = 0;
                // IncomePerLevel is zero-based, so level 1 reads element 0. Only the resource that
                // matches the generator type is added to incomeRate.
                var resources = generatorComponent.IncomePerLevel[_currentLevel - 1].Definition.Resources;
                foreach (var resource in resources)
                {
                    if (resource.Type == ResourceType.Wood && _buildingType is Common.Adventure.ConvertTownBuildingType.SmallWoodGenerator1)
                    {
                        incomeRate += resource.Amount;
                    }
                    else if (resource.Type == ResourceType.Stone && _buildingType is Common.Adventure.ConvertTownBuildingType.SmallStoneGenerator1)
                    {
                        incomeRate += resource.Amount;
                    }
                }
                
                // For example, width 120 gives a threshold of 6. With wood income 9, a building
                // that makes 4 leaves 5, which is below 6, so ThrowAway. A building that makes 3
                // leaves 6, so Indifferent.
                if(count - incomeRate < mapSize)
                    return UtilityCalculation.ThrowAway;

                return UtilityCalculation.Indifferent;
            });
            
            Consider("Sell resource building", _ => 
            {
                var calc = TakeCalculation(40);
                calc.Score = 1f;
                return calc;
            });
        }

        /// <summary>
        /// Runs the pooled sell action at once and returns an already-completed Async.
        /// </summary>
        public override Fennelia.Utilities.Async Execute()
        {
            _sellBuildingAction.Execute();

            return Fennelia.Utilities.Async.MakePrecompleted();
        }
        
        public IDetails DebugDetails => new Common.Ai.Debug.NormalisedScoreAiDebugDetails(Name, this);

        public override string Name => "Sell " + _buildingName;
        public override byte Icon => (byte)Ui.ConsoleIconType.SellBuilding;
        /// <summary>
        /// Takes the team from the building's current owner, not from the cached _team.
        /// </summary>
        public override int TeamId => _adventureFacade.MapEntities.GetOwningTeamId(_buildingToSell.Id);
        public override Vector2Int? Position => _buildingToSell.Position;
    }
}
