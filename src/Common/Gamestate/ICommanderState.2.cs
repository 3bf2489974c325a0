/*
 * Per-commander game state that is also a bacteria owner and information collector. It holds
 * identity (reference, faction indices, encounter and editor names, birth number), team and map
 * position, and movement. It also covers skills and skill points, the spell quickbar, essences and
 * spell-cast counters, battle map, music and surroundings, AI state, a destination, triggers and
 * neutral-hostile joining rules.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Triggers;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Gamestate.Unit;
using Fennelia.AtmosphereNS;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ICommanderState : IBacteriaOwner, IBacteriaInformationCollector
    {
        CommanderReference Reference { get; set; }
        bool WasCreatedFromRandomReference { get; set; }
        int DefinitionFactionIndex { get; set; }
        int TeamFactionIndex { get; set; }
        string EncounterName { get; set; }
        BattleSurroundingReference BattleSurrounding { get; set; }

        /// <summary>
        /// Values are compared by number, so setting Escaping stores the same 1 as Dead.
        /// </summary>
        CommanderInternalState InternalState { get; set; }

        bool IsAlive { get; }

        int TeamId { get; set; }
        
        UnityEngine.Vector2Int Position { get; set; }

        /// <summary>
        /// MovesLeft has no setter, so of the two movement values only MovesTaken can be written
        /// through this interface.
        /// </summary>
        float MovesLeft { get; }
        float MovesTaken { get; set; }

        int UnspentSkillPoints { get; set; }

        int[] SpellbookQuickbar { get; set; }
        
        List<SkillReference> Skills { get; set; }

        ICommanderStats Stats { get; set; }
        
        IEssenceWallet EssenceWallet { get; set; }

        int SpellsCastDuringCurrentTroop { get; set; }
        
        int SpellsCastDuringCurrentBattleRound { get; set; }

        int StoredBuildingId { get; set; }
        
        ICommanderAiState Ai { get; }

        string WantedBattleMap { get; set; }
        
        BattleMusic BattleMusic { get; set; }
        
        int TurnsEndedAsDead { get; set; }

        bool FreeInteraction { get; }
        
        ICommanderDestination Destination { get; }
        
        int NeutralHostileJoiningTeam { get; set; }
        
        /// <summary>
        /// Both answer per team id, while NeutralHostileJoiningTeam holds a single team id.
        /// </summary>
        bool WillAlwaysFightTeam(int teamId);
        bool WillAlwaysJoinTeam(int teamId);

        bool DisablesWithdraw { get; set; }
        
        CommanderTriggerData[] Triggers { get; set; }

        SongsOfConquest.ArtworkDirection ArtworkDirection { get; set; }

        float GetCalculatedXpMultiplier();

        WielderVaultSettings WielderVaultSettings { get; set; }

        /// <summary>
        /// BirthNumber has no setter here, unlike ParentMapEntityId and MapEditorIdentifier.
        /// </summary>
        int BirthNumber { get; }
        int ParentMapEntityId { get; set; }
        string MapEditorIdentifier { get; set; }
    }
}
