/*
 * Casts a battle spell for the current team. The validator lets server-created requests through;
 * otherwise it requires the sending client to belong to the current team. In both cases it then
 * asks the common spell handler whether the spell can be cast at the given points. The builder
 * casts through the server spell handler, which collects follow-up requests into a list, and adds
 * those requests and a Response in an order chosen by the spell tier's effect type. The executor
 * charges the commander named in the Response and counts the cast.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Spells;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class CastBattleSpellCommand: ICommandContainer
    {
        public class Request: IDebuggableCommandRequest
        {
            public int CasterTeamId;
            public SpellTypes Spell;
            /// <summary>
            /// The constructor overwrites this initializer, so Points is whatever list the caller
            /// passes.
            /// </summary>
            public List<Vector2Int> Points = new List<Vector2Int>();

            public Request(int casterTeamId, SpellTypes spell, List<Vector2Int> points)
            {
                this.CasterTeamId = casterTeamId;
                this.Spell = spell;
                this.Points = points;
            }

            public string GetDebugInfo()
            {
                return $"CasterTeamId: {CasterTeamId}. Spell:{Spell}";
            }
        }

        public class RequestValidator: AbstractCommandRequestValidator<Request>
        {
            [Inject] 
            private ICommonBattleFacade _battleFacade;
            [Inject]
            private ICommonSpellHandler _spellHandler;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {

                // A client request fails unless clientID is in the current team; server-created
                // requests skip this check but still go through CanCast, called with false as its
                // third argument.
                if (!info.isServerCreatedRequest && 
                    !_battleFacade.Teams.GetContainsClient(_battleFacade.Teams.Current.Id, clientID))
                    return Fail();
                return new ValidationResult(_spellHandler.CanCast(request.Spell, request.Points, false));
            }
        }

        public class ResponseBuilder: AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            private IServerSpellHandler _spellHandler;
            [Inject]
            private ISpellManifest _spellManifest;
            [Inject]
            private ICommonBattleFacade _battleFacade;
            protected override void BuildResponse(Request request, int clientID)
            {
                // The tier is the highest one available to the current commander, and only its
                // EffectType is used here, to choose the ordering below.
                var tierDefinition = _spellManifest.GetDefinition((ushort) request.Spell).GetHighestAvailableTier(_battleFacade.Commanders.Current);
                var requireToSendRequestsToServer = new List<ICommandRequest>();
                // Cast returns the result stored in the Response and appends any requests it needs
                // sent to the list passed in.
                var spellCastResponse = _spellHandler.Cast(request.Spell, request.Points,requireToSendRequestsToServer);
                switch (tierDefinition.EffectType)
                {
                    // For these two effect types the follow-up requests are added before the cast
                    // Response; for every other type the Response comes first.
                    case SpellEffectType.WizardWarDance:
                    case SpellEffectType.CavalrySpecialist:
                        ApplyRequests(requireToSendRequestsToServer);
                        AddBattleResponse(
                        new CastBattleSpellCommand.Response(spellCastResponse, request.Spell,
                            _battleFacade.Commanders.Current.Id));
                        break;
                    default:
                        AddBattleResponse(
                            new CastBattleSpellCommand.Response(spellCastResponse, request.Spell,
                                _battleFacade.Commanders.Current.Id));
                        ApplyRequests(requireToSendRequestsToServer);

                        break;
                }
            }

            /// <summary>
            /// Adds the requests in list order.
            /// </summary>
            private void ApplyRequests(List<ICommandRequest> requests)
            {
                for (int i = 0; i < requests.Count; i++)
                {
                    Add(requests[i]);
                }
                
            }
        }

        public class Response: IDebuggableCommandResponse
        {
            public SpellCastResponse CastResponse;
            public SpellTypes Spell;
            public int CommanderId;

            public Response(SpellCastResponse castResponse,SpellTypes spell, int commanderId)
            {
                this.CastResponse = castResponse;
                this.Spell = spell;
                this.CommanderId = commanderId;
            }

            public string GetDebugInfo()
            {
                return $"CommanderId: {CommanderId}. Spell:{Spell}";
            }
        }

        public class ResponseExecutor: AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;
            [Inject]
            private ISpellManifest _spellManifest;
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The commander is the one whose Id the builder stored, which was the current
                // commander at build time.
                var spellDefinition = _spellManifest.GetDefinition((ushort) response.Spell);
                var commanderState = _battleFacade.Commanders.Get(response.CommanderId);


                // Pays the spell's cost from the commander's essence wallet, then counts one more
                // spell for the current troop and one more for the current battle round.
                commanderState.EssenceWallet.PayForSpell(spellDefinition);
                commanderState.SpellsCastDuringCurrentTroop++;
                commanderState.SpellsCastDuringCurrentBattleRound++;
            }
        }
    }
}
