/*
 * Switches a commander to another commander definition through the request, validate, build and
 * execute steps. The validator accepts only server-created requests that change the commander's
 * reference. The builder queues removal of the bacterias tied to the old definition's
 * specializations, queues one add per specialization of the new definition, may queue a special
 * effect, and queues the Response last. The builder reads the old reference and stats before the
 * Response is executed, and the executor then applies the new reference, stats and faction index.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Adventure.Bacterias;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class ConvertCommanderCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public CommanderReference ConvertTo;
            public AdventureSpecialEffectType SpecialEffectType;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // A conversion to the reference the commander already has is rejected before the
                // origin of the request is checked.
                if(_adventureFacade.Commanders.Get(request.CommanderId).Reference == request.ConvertTo)
                {
                    return Fail();
                }

                // Only server-created requests pass, so a client can never ask for a conversion
                // directly.
                if(!info.isServerCreatedRequest)
                {
                    return Fail();
                }
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            ICommonAdventureFacade _adventureFacade;
            [Inject]
            IWielderLookup _wielderLookup;

            protected override void Build(Request request, int clientID)
            {
                ICommanderState commanderState = _adventureFacade.Commanders.Get(request.CommanderId);

                // The commander still has its old reference at build time, so this is the
                // definition being converted away from.
                ICommanderDefinition currentDef = _wielderLookup.Get(commanderState.Reference);
                var removeBacterias = new List<RemoveAdventureBacteriaCommand.Mapping>();
                foreach (var specialization in currentDef.Specializations)
                {
                    // A bacteria counts as coming from a specialization only if both its type and
                    // its duration type match. SingleOrDefault returns null on no match and throws
                    // if more than one bacteria matches.
                    BacteriaReference mappedBacteria = commanderState.Bacterias.SingleOrDefault(x => x.BacteriaType == specialization.BacteriaType
                                                                               && x.Duration.Type == specialization.DurationType);
                    if(mappedBacteria != null)
                    {
                        // The owning state is identified by its id plus the assembly-qualified
                        // name of its runtime type.
                        removeBacterias.Add(new RemoveAdventureBacteriaCommand.Mapping()
                        {
                            StateId = commanderState.Id,
                            StateTypeName = commanderState.GetType().AssemblyQualifiedName,
                            BacteriaReference = mappedBacteria
                        });
                    }
                    
                }

                // The removal request is queued even when no bacteria matched and the list is
                // empty.
                RemoveAdventureBacteriaCommand.Request removeBacteriasCommandRequest = new RemoveAdventureBacteriaCommand.Request(removeBacterias);
                Add(removeBacteriasCommandRequest);

                //intial gameplay bacterias
                var convertToDef = _wielderLookup.Get(request.ConvertTo);
                // Each specialization of the target definition becomes its own add request. The
                // caster information uses the commander's level and spell damage percent as they
                // are at build time, before the new stats are copied in.
                foreach (SerializableBacteriaDef specialization in convertToDef.Specializations)
                {
                    AddAdventureBacteriaCommand.Request newBacteriasRequest = new AddAdventureBacteriaCommand.Request(
                        commanderState.Id, 
                        commanderState.GetType(), 
                        specialization.BacteriaType,
                        specialization.GetDuration(),
                        new BacteriaCasterInformation()
                        {
                            ScalingLevel = commanderState.Level,
                            SpellDamagePowerPercent = commanderState.Stats.SpellDamagePowerPercent.GetValue()
                        });

                    Add(newBacteriasRequest);
                }

                // An effect is queued only when a type other than None was requested. It plays at
                // the commander's current position, with the enum cast to ushort for the response.
                if (request.SpecialEffectType != AdventureSpecialEffectType.None)
                {
                    Add(new PlaySpecialEffectCommand.Response()
                    {
                        Type = (ushort)request.SpecialEffectType,
                        Location = commanderState.Position
                    }, ResponseProcessType.SpecialTiming);
                }

                // ConvertFrom is read from the state before the executor changes it, so it holds
                // the old reference.
                var convertCommand = new Response()
                {
                    CommanderId = request.CommanderId,
                    ConvertFrom = commanderState.Reference,
                    ConvertTo = request.ConvertTo,
                    SpecialEffectType = request.SpecialEffectType
                };
                Add(convertCommand, ResponseProcessType.SpecialTiming);
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public CommanderReference ConvertFrom;
            public CommanderReference ConvertTo;
            public AdventureSpecialEffectType SpecialEffectType;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;

            [Inject] IWielderLookup _wielderLookup;
            protected override void Execute(Response response, ExecutorInfo info)
            {
                ICommanderState commanderState = _adventureFacade.Commanders.Get(response.CommanderId);
                // Experience is saved before the stat copy and written back after it. For example,
                // a commander with 350 experience still has 350 after taking the new definition's
                // stats.
                int originalExp = commanderState.Stats.Experience;
                ICommanderDefinition commanderDef = _wielderLookup.Get(response.ConvertTo);
                commanderState.Reference = response.ConvertTo;
                commanderState.Stats.CopyFrom(commanderDef.Stats);
                commanderState.Stats.Experience = originalExp;
                // The faction index follows the new definition, not the one the commander was
                // placed with.
                commanderState.DefinitionFactionIndex = commanderDef.FactionIndex;
            }
        }
    }
}
