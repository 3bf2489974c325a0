/*
 * Appends the sprite for a resource type or a stat modifier to a text mesh or a string. Each
 * method picks the matching sprite helper through a switch on the enum value.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest
{
    public static class UITextMeshIconUtilities
    {
        /// <summary>
        /// Appends to the text mesh in place and returns nothing. A resource type without a case
        /// appends nothing and raises no error.
        /// </summary>
        public static void AppendResourceSprite(this IUITextMesh tm, Resource resource)
        {
            switch (resource.Type)
            {
                case ResourceType.Gold:
                    tm.AppendGoldSprite();
                    break;

                case ResourceType.Wood:
                    tm.AppendWoodSprite();
                    break;

                case ResourceType.Stone:
                    tm.AppendStoneSprite();
                    break;

                case ResourceType.AncientAmber:
                    tm.AppendAncientAmberSprite();
                    break;

                case ResourceType.Glimmerweave:
                    tm.AppendGlimmerweaveSprite();
                    break;

                case ResourceType.CelestialOre:
                    tm.AppendCelestialOreSprite();
                    break;
            }
        }

        /// <summary>
        /// Strings are immutable, so each helper's return value is stored back into result. An
        /// unlisted resource type returns the text exactly as given.
        /// </summary>
        public static string AppendResourceSprite(this string text, ResourceType resource)
        {
            string result = text;
            switch (resource)
            {
                case ResourceType.Gold:
                    result = result.AppendGoldSprite();
                    break;

                case ResourceType.Wood:
                    result = result.AppendWoodSprite();
                    break;

                case ResourceType.Stone:
                    result = result.AppendStoneSprite();
                    break;

                case ResourceType.AncientAmber:
                    result = result.AppendAncientAmberSprite();
                    break;

                case ResourceType.Glimmerweave:
                    result = result.AppendGlimmerweaveSprite();
                    break;

                case ResourceType.CelestialOre:
                    result = result.AppendCelestialOreSprite();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Several modifiers share one icon. Melee, ranged and commander offense all add the
        /// offense sprite, troop and commander defense add the defense sprite, and troop and
        /// commander movement add the movement sprite. Any other modifier type returns the text
        /// unchanged.
        /// </summary>
        public static string AppendStatIcon(this string text, BacteriaModifierType modifierType)
        {
            var result = text;

            switch (modifierType)
            {
                case BacteriaModifierType.TroopMeleeOffense:
                case BacteriaModifierType.TroopRangedOffense:
                case BacteriaModifierType.CommanderOffense:
                    result = result.AppendOffenseSprite();
                    break;

                case BacteriaModifierType.TroopDefense:
                case BacteriaModifierType.CommanderDefense:
                    result = result.AppendDefenseSprite();
                    break;

                case BacteriaModifierType.TroopMovement:
                case BacteriaModifierType.CommanderMovement:
                    result = result.AppendMovementSprite();
                    break;
            }

            return result;
        }
    }
}
