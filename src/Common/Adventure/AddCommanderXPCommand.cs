/*
 * Grants experience to a commander and awards skill points for any levels gained. The validator
 * rejects the request unless the commander exists and is not empty, the XP is positive,
 * LimitXpGainPossible leaves room for a gain, and the server created the request. The builder then
 * works out the final gain: it scales the XP by the commander's multiplier, clamps it again, and
 * computes the level and skill-point gains. The executor only adds those precomputed numbers to
 * the commander's state.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Levels;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class AddCommanderXPCommand : ICommandContainer
    {
        // Don't allow 0 as index because .Fail doesn't work with 0.
        // We do a 1-based index here.
        public const byte InvalidCommander = 1;
        public const byte ReachedMaxLevel = 2;
        public const byte NotPositiveXP = 3;
        /// <summary>
        /// This is checked last, so a client-made request for a missing commander reports
        /// InvalidCommander rather than this code.
        /// </summary>
        public const byte NotServerCreated = 4;
        
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public int ExperienceGained;
            /// <summary>
            /// The builder only reacts to DontAwardSkillPoints; any other value awards one skill
            /// point per level gained.
            /// </summary>
            public AddCommanderXPType Type;
            public XpSource Source;
            /// <summary>
            /// When false, the builder skips GetTotalXPMultiplier and clamps ExperienceGained
            /// exactly as given.
            /// </summary>
            public bool ApplyXPMultipliers;
            
            public Request(int commanderId,
                int experienceGained,
                AddCommanderXPType type = AddCommanderXPType.Default,
                XpSource source = XpSource.Other,
                bool applyXpMultipliers = true)
            {
                CommanderId = commanderId;
                ExperienceGained = experienceGained;
                Source = source;
                ApplyXPMultipliers = applyXpMultipliers;
                Type = type;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);
                if (commander == null || commander.GetIsEmpty())
                {
                    return Fail(InvalidCommander);
                }

                if (request.ExperienceGained <= 0)
                {
                    return Fail(NotPositiveXP);
                }

                // This clamp uses the raw XP, before multipliers, so it only proves that some gain
                // is possible; the builder clamps again on the multiplied amount, and that can
                // give a different final number.
                int limitedXpGain = CommanderLevelUtility.LimitXpGainPossible(
                    request.ExperienceGained,
                    commander, _adventureFacade.Teams,
                    _aiAdventureDifficultySettings);

                if (limitedXpGain <= 0)
                {
                    return Fail(ReachedMaxLevel);
                }

                if (!info.isServerCreatedRequest)
                {
                    return Fail(NotServerCreated);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

            protected override void Build(Request request, int clientID)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);
                // The level is read before the gain so that levelsGained below is the difference
                // of two levels.
                var currentLevel = CommanderLevelUtility.GetLevelFromExperience(commander.Stats.Experience);

                int xpAfterMultipliers = request.ExperienceGained;
                if (request.ApplyXPMultipliers)
                {
                    // Math.Round rounds half to even by default: a multiplier of 1.5 on 25 XP
                    // gives 37.5, which rounds to 38, while 1.5 on 35 XP gives 52.5, which rounds
                    // to 52.
                    xpAfterMultipliers = (int)Math.Round(_adventureFacade.Commanders.GetTotalXPMultiplier(commander) *
                                                         xpAfterMultipliers);
                }

                // The Response carries this clamped value, not the requested or multiplied one.
                var limitedXpGain = CommanderLevelUtility.LimitXpGainPossible(
                    xpAfterMultipliers,
                    commander, _adventureFacade.Teams,
                    _aiAdventureDifficultySettings);

                // Example: a commander at level 3 whose experience plus the gain reaches level 5
                // gains 2 levels; a gain that crosses no level threshold gives 0.
                var levelsGained =
                    CommanderLevelUtility.GetLevelFromExperience(commander.Stats.Experience + limitedXpGain) -
                    currentLevel;

                var skillPointGain = (request.Type == AddCommanderXPType.DontAwardSkillPoints) ? 0 : levelsGained;

                Add(new Response(request.CommanderId, limitedXpGain, levelsGained, skillPointGain, request.Source),
                    ResponseProcessType.ForceExecuteAsServer);
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public int ExperienceGained;
            public int LevelsGained;
            public int SkillpointsGained;
            public XpSource Source;

            public Response(int commanderId,
                int experienceGained,
                int levelsGained,
                int skillpointsGained,
                XpSource source = XpSource.Other)
            {
                CommanderId = commanderId;
                ExperienceGained = experienceGained;
                LevelsGained = levelsGained;
                SkillpointsGained = skillpointsGained;
                Source = source;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(response.CommanderId);

                // Both values are added, not set, so every executed Response adds its amounts
                // again on top of the current state.
                commander.Stats.Experience += response.ExperienceGained;

                commander.UnspentSkillPoints = commander.UnspentSkillPoints + response.SkillpointsGained;
            }
        }
    }
}
