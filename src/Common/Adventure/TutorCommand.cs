/*
 * Lets one commander tutor another on the same team. The validator rejects the request if either
 * commander is missing, if they are on different teams, or if neither direction yields experience.
 * Otherwise it accepts server-created requests, or requests from clients that are allowed to take
 * a turn. The builder then issues a single AddCommanderXPCommand for the pupil. Both use
 * ExperienceGain, so validation and building agree on the amount.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure {
    public class TutorCommand : ICommandContainer {
        public class Request : ICommandRequest {
            public int Commander1Id;
            public int Commander2Id;

            public Request(int commander1Id, int commander2Id) {
                Commander1Id = commander1Id;
                Commander2Id = commander2Id;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request> {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                var commander1 = _adventureFacade.Commanders.Get(request.Commander1Id);
                var commander2 = _adventureFacade.Commanders.Get(request.Commander2Id);
                if (commander1 == null || commander2 == null) {
                    return Fail();
                }

                if (commander1.TeamId != commander2.TeamId) {
                    return Fail();
                }

                // Fails only when both directions give zero, so either commander can be listed
                // first; the builder picks the direction.
                if (ExperienceGain(commander1, commander2) <= 0 && ExperienceGain(commander2, commander1) <= 0) {
                    return Fail();
                }

                // Server-created requests pass whatever the turn state; client requests pass only
                // while that client may make a turn.
                return new ValidationResult(info.isServerCreatedRequest || _adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID));
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID) {
                var commander1 = _adventureFacade.Commanders.Get(request.Commander1Id);
                var commander2 = _adventureFacade.Commanders.Get(request.Commander2Id);

                // Commander1 as teacher is tried first; when that gives experience, only
                // commander2 is rewarded and the reverse direction is not applied.
                int expGain = ExperienceGain(commander1, commander2);
                if (expGain > 0) {
                    Add(new AddCommanderXPCommand.Request(request.Commander2Id, expGain, AddCommanderXPType.Default,
                        XpSource.Tutoring, false));
                    return;
                }

                expGain = ExperienceGain(commander2, commander1);
                Add(new AddCommanderXPCommand.Request(request.Commander1Id, expGain, AddCommanderXPType.Default,XpSource.Tutoring, false));
            }
        }

        /// <summary>
        /// The teacher's pool is floor(experience × TutorPercent / 100), and the pupil gains only
        /// the part above its own experience, scaled by its multiplier and rounded. For example, a
        /// teacher with 1000 XP at 25% has a pool of 250; a pupil with 100 XP and multiplier 1
        /// gains 150, while one with 300 XP gains 0.
        /// </summary>
        static int ExperienceGain(ICommanderState teacher, ICommanderState pupil) {
            int tutorXp = Mathf.FloorToInt(teacher.Stats.Experience * (teacher.Stats.TutorPercent.GetValue() / 100f));
            return tutorXp > pupil.Stats.Experience
                ? Mathf.RoundToInt((tutorXp - pupil.Stats.Experience) *  pupil.GetCalculatedXpMultiplier())
                : 0;
        }
    }
}
