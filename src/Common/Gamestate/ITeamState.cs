/*
 * Per-team state that is also a bacteria owner. It holds AI mode and difficulty, an alive flag,
 * colors, resources, statistics, faction, stats, lobby settings, non-aggression pacts and
 * bookkeeping ids. ITeamStats holds the team's modifiable dwelling, population cap and
 * construction values.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ITeamState : IBacteriaOwner, IBacteriaInformationCollector
    {
        public string StoredName { get; }
        AiMode AiMode { get; set; }
        AiDifficulty AiDifficulty { get; set; }
        bool IsAlive { get; set; }
        ColorCollection Colors { get; }
        int Color { get; }
        ITeamResourcesState Resources { get; set; }
        ITeamStatisticsState Statistics { get; }
        int FactionIndex { get; }
        ITeamStats Stats { get; set; }
        ITeamAiState Ai { get; }
        /// <summary>
        /// The list has no setter but is mutable, and SetNonAggressionPactStatus takes the other
        /// team's id and a bool.
        /// </summary>
        List<int> NonAggressionPacts { get; }
        LobbyPlayerSettings PlayerSettings { get; set; }
        int RoundWhenLostAbilityToPurchaseCommander { get; set; }

        int LastOpponentClientId { get; set; }

        void SetNonAggressionPactStatus(int otherTeamId, bool status);
        int LastUsedWielderId { get; set; }
    }

    public interface ITeamStats
    {
        IModifiableStats<int> SmallDwellingIncrease { get; }
        IModifiableStats<int> MediumDwellingIncrease { get; }
        IModifiableStats<int> LargeDwellingIncrease { get; }
        IModifiableStats<int> AllDwellingIncrease { get; }
        /// <summary>
        /// Only the population cap is min/max bounded; the other team stats are plain modifiable
        /// stats.
        /// </summary>
        IMinMaxModifiableStats<int> CommanderPopulationCap { get; }
        IModifiableStats<int> BuildingConstructionsPerBase { get; }
        
        void CopyFrom(ITeamStats other);
    }
}
