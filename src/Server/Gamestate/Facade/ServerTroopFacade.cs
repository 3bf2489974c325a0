/*
 * Builds new troop states on the server from a troop reference, using the adventure state factory.
 */
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public class ServerTroopFacade : CommonTroopFacade, IServerTroopFacade
    {
        #region Private Variables
        private IAdventureStateFactory _adventureStateFactory;
        #endregion

        #region Constructor
        public ServerTroopFacade(IAdventureState adventureState, IAdventureStateFactory adventureStateFactory, IFactionLookup factionLookup, IAiAdventureDifficultySettings aiAdventureDifficultySettings)
            : base(adventureState, factionLookup, aiAdventureDifficultySettings)
        {
            _adventureStateFactory = adventureStateFactory;
        }
        #endregion

        #region Methods
        public ITroopState Create(TroopReference r)
        {
            // Faction, unit, size and upgrade come from the reference, and the id source comes
            // from the adventure state. The troop is only returned and is not added to any state
            // here.
            return _adventureStateFactory.CreateTroop(0, 0, r.FactionIndex, r.UnitIndex, r.Size, r.UpgradeType, _adventureState.GenerateUniqueId);
        }
        #endregion
    }
}
