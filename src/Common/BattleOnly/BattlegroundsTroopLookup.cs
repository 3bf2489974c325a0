/*
 * Builds a BattlegroundsTroopDetails value for one troop reference and amount by combining the
 * unit definition from the faction lookup with the given icon factory, bacteria lookup and ability
 * manifest; the method is static, so no component instance is needed.
 */
using Newtonsoft.Json.Linq;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;

namespace SongsOfConquest.Common.BattleOnly
{
    public class BattlegroundsTroopLookup : MonoBehaviour
    {
        public static BattlegroundsTroopDetails GetTroopDetails(TroopReference troop, int size, IFactionLookup factionLookup, IBacteriaLookup bacteriaLookup, IMenuIconFactory menuIconFactory, ITroopAbilityManifest abilityManifest) 
        {
            var troopDefinition = factionLookup.GetUnit(troop);

            BattlegroundsTroopDetails troopDetails = default;
            troopDetails.Description.NameKey = troopDefinition.NameKey;
            troopDetails.Description.DescriptionKey = troopDefinition.DescriptionKey;
            troopDetails.Description.Icon = menuIconFactory.GetTroopIcon();
            troopDetails.Description.Amount = size;
            troopDetails.Stats = troopDefinition.Stats;
            troopDetails.Reference = troop;
            // The given size also serves as the bacteria-altered maximum, so no bacteria
            // adjustment is applied here.
            troopDetails.BacteriaAlteredMaxTroopSize = size;
            troopDetails.BacteriaLookup = bacteriaLookup;
            troopDetails.Bacterias = troopDefinition.Bacterias;
            // TroopAbilityType.None maps to a null definition; any other value is cast to ushort
            // and used as the manifest key.
            troopDetails.AbilityDefinition = (troopDefinition.TroopAbility == TroopAbilityType.None ? null
                : abilityManifest.GetDefinition((ushort)troopDefinition.TroopAbility));
            return troopDetails;
        }
    }
}
