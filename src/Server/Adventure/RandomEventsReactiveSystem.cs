/*
 * Rolls random events for living, human-controlled, non-neutral teams when an adventure turn ends,
 * and feeds the resulting requests to the command processor one per update. For each such team it
 * seeds Unity's global random generator from the instance seed, current turn and team id. It then
 * tries the map's custom events first; only if none qualifies, and the map metadata enables random
 * events, does it ask the events manager. Requests wait in _requestQueue until HandleUpdate drains
 * them, one per call.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Server.Adventure
{
    public class RandomEventsReactiveSystem : AbstractReactiveSystem
    {
        /// <summary>
        /// Spreads seeds apart per turn and team. For example, instance seed 1000, turn 4 and team
        /// 2 give 1000 + (4 + 2) * 50 = 1300.
        /// </summary>
        private const int _seedMultiplier = 50;
        private IRandomEventsManager _eventsManager;
        private IServerCommandProcessor _commandProcessor;
        private IServerAdventureFacade _adventureFacade;
        private IClientSettings _clientSettings;
        /// <summary>
        /// Filled by HandleResponseExecuted and drained by HandleUpdate; it is never cleared
        /// otherwise.
        /// </summary>
        private Queue<ICommandRequest> _requestQueue = new Queue<ICommandRequest>();

        public RandomEventsReactiveSystem
        (
            IServerCommandProcessor commandProcessor,
            IRandomEventsManager eventsManager,
            IServerAdventureFacade adventureFacade,
            IClientSettings clientSettings
        )
        {
            _commandProcessor = commandProcessor;
            _eventsManager = eventsManager;
            _adventureFacade = adventureFacade;
            _clientSettings = clientSettings;
        }

        public override void HandleResponseExecuted(ICommandResponse r)
        {
            // Both the map setting and the debug client setting must allow events, or nothing is
            // rolled.
            if (_adventureFacade.MapSettings.DisableRandomEvents) return;

            if (!_clientSettings.Debug.RandomEvents)
                return;

            IEnumerable<ITeamState> teamsToRollFor = null;
            RandomEventEvaluationTrigger evaluationTrigger = RandomEventEvaluationTrigger.Undefined;
            
            switch (r)
            {
                case EndAdventureTurnCommand.Response endTurnResponse:
                {
                    evaluationTrigger = RandomEventEvaluationTrigger.YourTurn;
                    // Only teams marked alive in the new turn are considered. The projection runs
                    // lazily during the loop below, where a null team is skipped.
                    teamsToRollFor = endTurnResponse.NewTurn.Teams.Where(x => x.IsAlive).Select(x => _adventureFacade.Teams.Get(x.TeamId));
                    break;
                }
            }

            // Only an end-of-turn response sets a trigger, so other responses fall through with
            // nothing rolled.
            if (evaluationTrigger != RandomEventEvaluationTrigger.Undefined && teamsToRollFor != null)
            {
                foreach (ITeamState teamToRollFor in teamsToRollFor)
                {
                    if (teamToRollFor == null) continue;
                    // Any AI mode other than Off excludes the team.
                    if (teamToRollFor.AiMode != Common.Ai.AiMode.Off)
                        continue; // only humans can get random events
                    if (teamToRollFor.GetIsNeutral())
                    {
                        // skip neutral factions
                        continue;
                    }
                    // only roll the random generator with the seed of this instance (board) so we can have consistent results
                    // between network and offline
                    MapFormat mapFormat = _adventureFacade.Level.GetMapFormat();
                    int seed = _adventureFacade.InstanceRandomSeed + (_adventureFacade.Teams.CurrentTurn + teamToRollFor.Id) * _seedMultiplier;
                    // Resetting the global generator makes the dice roll and the candidate pick
                    // that follows reproducible for the same seed.
                    UnityEngine.Random.InitState(seed);
                    IRandomEventDefinition toSendDef = GetEligibleCustomRandomEvent(_adventureFacade, evaluationTrigger, UnityEngine.Random.value, teamToRollFor.Id, _adventureFacade.Level.GetMap());

                    // if there is a map event and it can be played then it triggers and skips the normal event roll
                    if (toSendDef != null)
                    {
                        // The seed travels with the request so the event can be replayed with the
                        // same numbers.
                        RandomEventCommand.Request request = new RandomEventCommand.Request(new RandomEventReference
                        {
                            UniqueName = toSendDef.UniqueName,
                        }, teamToRollFor.Id, seed);

                        _requestQueue.Enqueue(request);
                        continue; // no need to roll the normal event if we have a map event already selected
                    }

                    if (mapFormat.Metadata.RandomEventsEnabled) // only roll the normal events if the map metadata allows them
                    {
                        // The events manager receives the seed explicitly rather than relying on
                        // the generator state set above.
                        IRandomEventDefinition chanceDef = _eventsManager.GetRandomEvent(evaluationTrigger, teamToRollFor.FactionIndex, seed, _adventureFacade, teamToRollFor.Id);
                        if (chanceDef != null)
                        {
                            RandomEventCommand.Request request = new RandomEventCommand.Request(new RandomEventReference
                            {
                                UniqueName = chanceDef.UniqueName,
                            }, teamToRollFor.Id, seed);
                            _requestQueue.Enqueue(request);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters the map's custom events by chance, trigger and requirements, then picks one of
        /// the survivors at random using the already seeded global generator.
        /// </summary>
        public IRandomEventDefinition GetEligibleCustomRandomEvent(ICommonAdventureFacade facade, RandomEventEvaluationTrigger eventEvaluationTrigger, float diceRoll,
           int teamId, MapFormat map)
        {
            IRandomEventDefinition randomEventDef = null;

            // One roll is shared by all definitions. An event with ChanceOfHappening 0.25 passes
            // when the roll is at least 0.75, so any event with a higher chance also passes if its
            // trigger and requirements match.
            IRandomEventDefinition[] possibleDefs = map.Metadata.GetCustomRandomEvents().Where(x =>
                diceRoll >= 1f - x.ChanceOfHappening &&
                x.EventEvaluationTrigger == eventEvaluationTrigger &&
                x.DoesMeetRequirements(facade, teamId)).ToArray();

            if (possibleDefs.Length > 0)
            {
                // The integer overload of Range excludes its upper bound, so each candidate index
                // from 0 to Length - 1 can be picked.
                randomEventDef = possibleDefs[UnityEngine.Random.Range(0, possibleDefs.Length)];
            }

            return randomEventDef;
        }

        public override void HandleUpdate()
        {
            // At most one request is processed per update, so several events are spread across
            // successive updates.
            if (_requestQueue.Count > 0)
                _commandProcessor.ProcessServerRequest(_requestQueue.Dequeue());
        }
    }
}
