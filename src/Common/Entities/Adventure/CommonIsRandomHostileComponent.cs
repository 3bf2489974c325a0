/*
 * Turns a map-editor placeholder into a hostile army on the adventure map. The shared abstract
 * base exposes the editor Identifier and an abstract Spawn. The client version does nothing when
 * Spawn is called. The server version spawns during Initialize when AutoSpawn is set. Spawning
 * destroys the placeholder entity, rolls a random army from the overridable data, and sends a
 * create-hostile request built from that data and the placeholder's position.
 */
using Fennelia.Networking;
using UnityEngine;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Server.Gamestate;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonIsRandomHostileComponent : AbstractAdventureMapEntityComponent<IsRandomHostileComponentOverridableData, EmptyMapEntityComponentStaticData, IIsRandomHostileComponent>, IIsRandomHostileComponent
    {
        public string Identifier => OverridableData.Identifier;

        /// <summary>
        /// Each side decides what spawning means; the client override is empty.
        /// </summary>
        public abstract void Spawn();
    }

    public class ClientIsRandomHostileComponent : CommonIsRandomHostileComponent, IClientMapEntityComponent
    {
        public override void Spawn()
        {
        }
    }

    public class ServerIsRandomHostileComponent : CommonIsRandomHostileComponent, IServerMapEntityComponent
    {
        [Zenject.Inject] private Fennelia.Networking.Commands.IServerCommandProcessor _commandProcessor;
        [Zenject.Inject] private IArmyFactory _armyFactory;
        [Zenject.Inject] private IServerAdventureFacade _adventureFacade;

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        /// <summary>
        /// If AutoSpawn is false, Initialize does nothing and the placeholder entity stays on the
        /// map.
        /// </summary>
        public override void Initialize()
        {
            if (OverridableData.AutoSpawn)
            {
                Spawn();
            }
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
        public override void Spawn()
        {
            // The placeholder is destroyed by its Id before the hostile request is sent;
            // Entity.Position is still read afterwards for the new hostile.
            _commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(Entity.Id));

            // The random troops and the neutral commander come from the same routine that Create
            // in the overridable data uses.
            OverridableData.CreateRandomArmy(_armyFactory, _adventureFacade, out var troops, out var commander);

            // The trigger list uses the same order as Create in the overridable data: area,
            // pre-battle, post-battle, post-death. Team lists are converted from editor team info
            // to team state ids through the facade.
            _commandProcessor.ProcessServerRequest(new CreateHostileCommand.Request
            {
                MapEditorIdentifier = OverridableData.Identifier,
                EncounterName = OverridableData.EncounterName,
                Commander = commander,
                Troops = troops,
                Position = Entity.Position,
                BattleMapName = OverridableData.BattleMapName,
                BattleMusic = OverridableData.BattleMusic,
                BattleSurrounding = OverridableData.BattleSurrounding,
                TriggerData = new List<CommanderTriggerData>
                {
                    OverridableData.AreaTrigger,
                    OverridableData.PreBattleTrigger,
                    OverridableData.PostBattleTrigger,
                    OverridableData.PostDeathTrigger
                },
                ArtworkDirection = OverridableData.ArtworkDirection,
                AlwaysFightTeams = OverridableData.AlwaysFightTeams.Select(sti => _adventureFacade.Teams.GetTeamStateId(sti)).ToList(),
                AlwaysJoinTeams = OverridableData.AlwaysJoinTeams.Select(sti => _adventureFacade.Teams.GetTeamStateId(sti)).ToList(),
                DisablesWithdraw = OverridableData.DisableWithdraw
            });
        }
    }
}
