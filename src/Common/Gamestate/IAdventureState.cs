/*
 * Root adventure state. It inherits many provider roles, including teams, commanders, troops,
 * triggers, partnerships and rounds. To these it adds the level, AI state, running battles, game
 * mode, a random seed, the income registry, the current turn, map settings, config text, playtime,
 * load count and Clear.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Objectives.Story;
using SongsOfConquest.Common.Triggers;
using Fennelia.Utilities;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Common.Gamestate
{
    public interface IAdventureState : IBacteriaOwner, IArtifactProvider, IUniqueIdProvider, IResearchProvider,
        ITeamProvider, ICommanderProvider, ITroopProvider, IStoryObjectiveProvider, IPartnershipProvider, 
        ITriggerProvider, IDeserializable, IGameCriteriaVariableProvider, IRoundProvider
    {
        bool IsStarted { get; set; }
        ILevelState LevelState { get; }
        
        IAiAdventureState Ai {
            get;
        } 
        
        /// <summary>
        /// Battles has no setter, but the returned List is mutable, so callers can add and remove
        /// battles through it.
        /// </summary>
        List<IBattleState> Battles { get; }

        GameMode GameMode { get; set; }

        int InstanceRandomSeed
        {
            get;
            set;  
        }

        IIncomeRegistry IncomeRegistry
        {
            get;
        }

        int CurrentTurn { get; set; }

        MapSettings MapSettings { get; set; }
        
        string GameConfig { get; set; }
        
        void Clear();

        int PlaytimeInSeconds { get; set; }

        int LoadCount { get; set; }
    }
}
