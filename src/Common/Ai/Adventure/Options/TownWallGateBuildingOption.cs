/*
 * Scores building a town wall gate when enemies are present around the town's region, and reports
 * that resources may be saved for it only once that has been seen. With a main commander, the
 * region's roaming threat as seen by that commander decides. Without one, the region's commanders
 * are scanned for a non-empty entry on an enemy team. A hit sets _enemyInRegion and gives a score
 * of 1, which CanSaveFor then returns.
 */
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Regions;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class TownWallGateBuildingOption : AbstractBuildingOption
    {
        /// <summary>
        /// Cleared whenever the considerations are set up and set only by the Enemy in region
        /// consideration, so CanSaveFor stays false until that consideration finds a threat.
        /// </summary>
        private bool _enemyInRegion;

        public TownWallGateBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.TownWallGate;

        protected override void AdditionalConsiderations()
        {
            _enemyInRegion = false;
            Consider("Enemy in region", input =>
            {
                var mapEntityRegionData = input.MapEntityRegion.Get(_townOrSettlement);
                // A town not found in any region gets a neutral result and leaves _enemyInRegion
                // false.
                if (!mapEntityRegionData.FoundRegion)
                {
                    return UtilityCalculation.Indifferent;
                }

                if (_teamBuildingContext.MainCommander != null)
                {
                    // Take a look at regional threat first. If there is no threat at all, ignore the walls.
                    var threatData = input.RegionRoamingThreat.Get<AdventureRegionData>(_teamBuildingContext.MainCommander, mapEntityRegionData.Region);

                    if (threatData.LargestThreat.Equals(ThreatLevelPayload.none))
                    {
                        return UtilityCalculation.Indifferent;
                    }
                }
                else
                {
                    // new AI does not have any main commander because they have not yet recruited a commander, as such we are using this to determine if the town should have gates or not
                    bool foundEnemy = false;
                    foreach (var commanderState in mapEntityRegionData.Region.Data.Commanders)
                    {
                        // Empty commander entries are skipped. The first non-empty entry on an
                        // enemy team ends the scan.
                        if (!commanderState.Value.GetIsEmpty())
                        {
                            ITeamState commanderTeam = _adventureFacade.Teams.Get(commanderState.Value.TeamId);
                            if (input.AreEnemyTeams(_team, commanderTeam))
                            {
                                foundEnemy = true;
                                break;
                            }
                        }
                    }

                    if (!foundEnemy)
                    {
                        return UtilityCalculation.Indifferent;
                    }
                }

                _enemyInRegion = true;
                var calculation = TakeCalculation();
                calculation.Score = 1;
                return calculation;
            });
        }

        protected override bool CanSaveFor => _enemyInRegion;
    }
}
