/*
 * Changes the adventure map settings. Server-created requests may apply any settings. A client
 * must be hosting the current game and must send settings that differ from the current ones. It
 * also may not change the resources multiplier, dwelling multiplier, wielder cap, hostile growth
 * rate, random-event toggle or random seed. The builder emits the full settings and, when the
 * simultaneous-turns choice differs from the server facade's value, also queues a turn-style
 * change.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;
using AdventureFacade = SongsOfConquest.Common.Gamestate.ICommonAdventureFacade;

namespace SongsOfConquest.Common.Adventure
{
    public class UpdateMapSettingsCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public MapSettings NewSettings;

            public Request(MapSettings newSettings)
            {
                NewSettings = newSettings;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ILavaNetManager       _lavaNetManager;
            [Inject] private AdventureFacade       _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // server initiated command is always a success.
                if (info.isServerCreatedRequest)
                {
                    return Succeed();
                }

                // if the client is not hosting this game, deny the command.
                if (_lavaNetManager.currentGame == null || !_lavaNetManager.currentGame.isHosting)
                {
                    return Fail();
                }

                // Settings equal to the current ones are rejected, so a host update that would
                // change nothing produces no response.
                if (request.NewSettings.Equals(_adventureFacade.MapSettings))
                {
                    return Fail();
                }

                // Any difference in one of these locked fields rejects the whole request with a
                // warning. Fields outside this list, such as SimultaneousTurns, pass through.
                if (request.NewSettings.ResourcesMultiplier != _adventureFacade.MapSettings.ResourcesMultiplier ||
                    request.NewSettings.DwellingMultiplier != _adventureFacade.MapSettings.DwellingMultiplier ||
                    request.NewSettings.WielderCap != _adventureFacade.MapSettings.WielderCap ||
                    request.NewSettings.HostileGrowthRate != _adventureFacade.MapSettings.HostileGrowthRate ||
                    request.NewSettings.DisableRandomEvents != _adventureFacade.MapSettings.DisableRandomEvents ||
                    request.NewSettings.RandomSeed != _adventureFacade.MapSettings.RandomSeed)
                {
                    Debug.LogWarning("UpdateMapSettingsCommand failed validation: unsupported changes in new map settings");
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.NewSettings));
                // SimultaneousTurns true maps to TurnStyle.SimultaneousRound, and false maps to
                // TurnStyle.OneAtATime.
                if (request.NewSettings.SimultaneousTurns != _adventureFacade.MapSettings.SimultaneousTurns)
                {
                    Add(new UpdateAndResortTurnStyleCommand.Request(request.NewSettings.SimultaneousTurns ? TurnStyle.SimultaneousRound : TurnStyle.OneAtATime));
                }
            }
        }

        public class Response : ICommandResponse
        {
            public MapSettings NewSettings;

            public Response(MapSettings newSettings)
            {
                NewSettings = newSettings;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private AdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Values are copied into the facade's existing MapSettings object rather than
                // replacing the reference, so code holding that object sees the new values.
                _adventureFacade.MapSettings.CopyFrom(response.NewSettings);
            }
        }
    }
}
