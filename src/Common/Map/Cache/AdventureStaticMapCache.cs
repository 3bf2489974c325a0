/*
 * Supplies the adventure level's map to the static cost cache. It marks the map as not a battle,
 * so the road multipliers apply.
 */
using _2_GameDataLayer.Map.Cache;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.Utilities.Collections;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Map.Cache
{
    public class AdventureStaticMapCache : AbstractStaticMapCache
    {
        private IAdventureState _adventureState;

        public AdventureStaticMapCache( ICartographyManifest manifest, IAdventureState adventureState, ICartographyConverter converter )
            : base( manifest, adventureState.LevelState.Map.Metadata.Size, converter )
        {
            _adventureState = adventureState;
        }


        protected override MapFormat Map => _adventureState.LevelState.Map;
        protected override bool IsBattle => false;
    }
}
