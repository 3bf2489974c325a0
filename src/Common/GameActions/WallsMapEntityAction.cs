/*
 * Wraps raising a map entity's walls as a HUD action. CanExecute turns the facade's error codes
 * into reasons, and Execute issues the walls command. GetDetails gathers the entity's details, its
 * owning faction, and the GarrisonComponent of that faction's town-wall garrison blueprint, to
 * describe what the walls provide. All three services come from Zenject field injection, so each
 * call needs injection to have happened first.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions
{
    public class WallsMapEntityAction : AbstractGameAction
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private IConvertTownTable _convertTownTable;

        private int _mapEntityId;

        public WallsMapEntityAction(int mapEntityId, Sprite icon, string executionSoundKey, int actionHUDIndex)
        {
            _mapEntityId = mapEntityId;
            Icon = icon;
            ExecutionSoundKey = executionSoundKey;
            ActionHUDIndex = actionHUDIndex;
        }

        public override bool CanExecute(out GameActionReason reason)
        {
            var result = _adventureFacade.Commands.CanLevelUpMapEntityWalls(_mapEntityId);
            if (result.success)
            {
                reason = GameActionReason.Success;
                return true;
            }

            switch (result.errorCode)
            {
                case LevelUpMapEntityWallsCommand.CantAfford:
                    reason = GameActionReason.CantAfford;
                    break;
                case LevelUpMapEntityWallsCommand.MissingResearch:
                    reason = GameActionReason.MissingResearch;
                    break;
                // A map setting that forbids walls becomes DisabledByMap, which GetDetails passes
                // on as IsDisabledByMap.
                case LevelUpMapEntityWallsCommand.PreventWallConstruction:
                    reason = GameActionReason.DisabledByMap;
                    break;
                // Any unlisted error code becomes the generic Fail.
                default:
                    reason = GameActionReason.Fail;
                    break;
            }

            return false;
        }

        public override void Execute()
        {
            _adventureFacade.Commands.LevelUpMapEntityWalls(_mapEntityId);
        }

        public override IDetails GetDetails()
        {
            // Repeats the same check only to learn whether the map forbids walls; the bool result
            // is not used.
            CanExecute(out var reason);
            var entityDetails = _adventureFacade.MapEntities.GetDetailsFromId(_mapEntityId);
            var factionId = _adventureFacade.MapEntities.GetOwningFactionId(_mapEntityId);
            // Finds the faction's wall garrison building, then reads the GarrisonComponent from
            // that building's blueprint.
            var garrisonUnit = _convertTownTable.GetBuilding(factionId, ConvertTownBuildingType.TownWallGarrison);
            var garrisonComponent = _adventureFacade.MapEntities
                .GetBlueprint(garrisonUnit).GetComponentBlueprint<GarrisonComponent>();
            return new WallsBuildingDetails
            {
                FactionLookup = _factionLookup,
                MapEntityDetails = entityDetails,
                GarrisonComponent = garrisonComponent,
                TroopIcon = "".AppendTroopIcon(),
                FactionId = factionId,
                IsDisabledByMap = reason == GameActionReason.DisabledByMap
            };
        }

        public override Sprite Icon { get; }
        public override string ExecutionSoundKey { get; }
        public override int ActionHUDIndex { get; }
        public override GameActionHighlightEvent HighlightEvent => GameActionHighlightEvent.None;
        public override bool IsToggleAction => false;
        public override string ToString() => $"{nameof(WallsMapEntityAction)}({_mapEntityId})";
    }
}
