/*
 * Declares the source of menu icon sprites: resource, input and essence icons come back through
 * Async<Sprite>, while troop, building-in-progress, upgrade, defence and pillage icons return a
 * Sprite directly.
 */
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using UnityEngine;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
namespace SongsOfConquest.Client.Menu
{
    public interface IMenuIconFactory
    {
        Async<Sprite> GetResourceIcon(ResourceType type, bool largeIcon = false);
        Async<Sprite> GetInputIcon(InputType type);
        /// <summary>
        /// Each essence icon variant (large, large non-active, small, without background, bare
        /// symbol) has its own call.
        /// </summary>
        Async<Sprite> GetLargeEssenceIcon(EssenceType type);
        Async<Sprite> GetLargeNonActiveEssenceIcon(EssenceType type);
        Async<Sprite> GetSmallEssenceIcon(EssenceType type);
        Async<Sprite> GetEssenceIconWithoutBackground(EssenceType type);
        Async<Sprite> GetEssenceSymbol(EssenceType type);
        Sprite GetTroopIcon();
        Sprite GetBuildingInProgressIcon();
        Sprite GetUpgradeIcon();
        Sprite GetDefenceIcon();
        Sprite GetPillageIcon();
    }
}
