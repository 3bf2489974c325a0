/*
 * Battle damage preview view: shows damage against enemies within walking range, a reloading
 * notice, or a ranged-blocked notice, and hides.
 */
namespace SongsOfConquest.Client.Battle.View
{
    using System.Collections.Generic;
    using SongsOfConquest.Common.Battle;

    public interface IBattleDamagePreview
    {
        void Show(IBattleTroopState troopAtPosition, List<IBattleTroopState> enemiesWithinWalkingRange);
        void Hide();
        void ShowReloading(IBattleTroopState targetTroop);
        void ShowCannotUseRangedWhenNextToEnemy(IBattleTroopState troopAtPosition);
    }
}
