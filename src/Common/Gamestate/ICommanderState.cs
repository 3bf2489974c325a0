/*
 * The contract for a commander's state, layering experience, movement, team, skills, artifacts,
 * level and status flags onto a map entity that has stats, can be AI-controlled and handles common
 * events. Other code reads Skills to find skill levels, and reads TeamId to give commanders, and
 * artifacts they have equipped, a team.
 */
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.EventHandling;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Network;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ICommanderState : IMapEntityState, IHasStats, IAIControllable, IHasMovement, IHandlesEvents<ICommonEvent>
    {
        int Experience { get; }

        string Name { get; }

        float MovesLeft { get; }

        bool IsInactive { get; }

        /// <summary>
        /// The bacteria facade returns this value for a commander owner and for any artifact it has
        /// equipped.
        /// </summary>
        int TeamId { get; }

        int StoredBuildingId { get; }

        /// <summary>
        /// GetHasSkill and GetLevelOfSkill search this list, matching on Skill and reading Level.
        /// </summary>
        List<SkillReference> Skills { get; }

        ItemList<ArtifactReference> Artifacts { get; }

        bool IsAlive { get; }

        bool IsLocal { get; }

        int TremorLevel { get; }

        bool IsUnderHealthThreshold { get; }

        int PlayerIndex { get; }

        int Level { get; }

        int UnspentSkillPoints { get; }

        int AutomvedCountdown { get; }

        float LobbyMMR { get; }
    }
}
