/*
 * Lets the server set one of four atmosphere conditions on the current map. A server-created
 * request validated on the server is broadcast unchanged. Each executor writes the condition into
 * the map metadata slot chosen by Type. It does this on the adventure map, the battle map or both,
 * depending on which facades are bound.
 */
using Fennelia.AtmosphereNS;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ChangeWeatherCommand : ICommandContainer
    {
        /// <summary>
        /// Selects which metadata field is written: the Default, Current, Offset or Overlay
        /// atmosphere condition.
        /// </summary>
        public enum ChangeWeatherType : byte
        {
            Default,
            Current,
            Offset,
            Overlay
        }
        
        public class Request : ICommandRequest
        {
            /// <summary>
            /// Type defaults to Current, so a request that only sets Condition changes the current
            /// atmosphere.
            /// </summary>
            public ChangeWeatherType Type = ChangeWeatherType.Current;
            public AtmosphereCondition Condition;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return new ValidationResult(info.isValidatingOnServer &&
                                            info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response
                    {
                        Type = request.Type,
                        Condition =  request.Condition
                    },
                    ResponseProcessType.Broadcast);
            }
        }

        public class Response : ICommandResponse
        {
            /// <summary>
            /// Mirrors the request, including the Current default.
            /// </summary>
            public ChangeWeatherType Type = ChangeWeatherType.Current;
            public AtmosphereCondition Condition;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Both facades are optional. The executor can run where only an adventure facade, only
            /// a battle facade, or both are bound, and a facade that is not bound stays null.
            /// </summary>
            [InjectOptional]
            private ICommonAdventureFacade _adventureFacade;
            [InjectOptional]
            private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                if (_adventureFacade != null)
                {
                    TrySet(response.Type, _adventureFacade.Level.GetMap(), response.Condition);
                }

                if (_battleFacade != null)
                {
                    TrySet(response.Type, _battleFacade.Level.GetMap(), response.Condition);
                }
            }

            private void TrySet(ChangeWeatherType type, MapFormat map, AtmosphereCondition condition)
            {
                // A null map is skipped, so the other facade's map can still be updated.
                if (map == null)
                { 
                    return;
                }

                // Any Type outside the four known values falls through the switch and changes
                // nothing.
                switch (type)
                {
                    case ChangeWeatherType.Default:
                        map.Metadata.DefaultAtmosphereCondition = condition;
                        break;
                    case ChangeWeatherType.Current:
                        map.Metadata.AtmosphereCondition = condition;
                        break;
                    case ChangeWeatherType.Offset:
                        map.Metadata.AtmosphereOffsetCondition = condition;
                        break;
                    case ChangeWeatherType.Overlay:
                        map.Metadata.AtmosphereOverlayCondition = condition;
                        break;
                }
            }
        }
    }
}
