/*
 * Extends the shared battle level facade with client-only lookups: the battle surroundings and,
 * for a map point, the ground's special-effect and sound keys. Both key lookups take the theme and
 * ground type that the base reports for the point and resolve them through the cartography visual
 * manifest.
 */
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.Facade
{
    //==================================================================================================================
    public class ClientBattleLevelFacade : CommonBattleLevelFacade, IClientBattleLevelFacade
    {
        //--------------------------------------------------------------------------------------------------------------
        private ICartographyVisualManifest _visualManifest;

        // ---------------------------------------------------------------------------------------------------------
        public ClientBattleLevelFacade(IBattleState battleState, IMapManager mapManager, IMapProvider mapProvider, ICartographyConverter  converter, ICartographyVisualManifest visualManifest, IPathfinder pathfinder, IBattlePathfinder battlePathfinder, ICommonBattleMapEntityFacade mapEntityFacade, ICacheManager cacheManager) 
            : base(battleState, mapManager, mapProvider, converter, pathfinder, battlePathfinder, mapEntityFacade, cacheManager)
        {
            // The base constructor does not receive the manifest; only the two key lookups below
            // use it.
            this._visualManifest = visualManifest;
        }
        
        // --------------------------------------------------------------------------------------------------------------
        public BattleSurroundings Surroundings { get { return _battleState.Surroundings; } }

        //--------------------------------------------------------------------------------------------------------------
        public string GetGroundSpecialEffectKey(Vector2Int point)
        {
            // This is a two-step lookup. The point's theme selects a visual theme, and then the
            // point's ground type selects an entry whose SpecialEffectKey is returned.
            return this._visualManifest.GetTheme(this.GetTheme(point)).GetType(this.GetType(point)).SpecialEffectKey;
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public string GetGroundSoundKey(Vector2Int point)
        {
            // The theme lookup is the same, but the sound key is asked of the theme by ground type
            // instead of being read from a type entry.
            return this._visualManifest.GetTheme(this.GetTheme(point)).GetSoundKey(this.GetType(point));
        }
    }
}
