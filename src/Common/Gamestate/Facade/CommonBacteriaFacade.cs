/*
 * Resolves bacteria owners through the adventure state and maps an owner to a team id by matching
 * its runtime type. Map entities are passed to the map entity facade, and equipped artifacts are
 * traced through the commander list.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Global;
using System;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class CommonBacteriaFacade : ICommonBacteriaFacade
    {
        private IAdventureState _adventureState;
        private ICommonMapEntityFacade _mapEntityFacade;

        /// <summary>
        /// Only adventureState is null-checked; mapEntityFacade is read only when an
        /// IMapEntityState owner reaches the switch.
        /// </summary>
        public CommonBacteriaFacade(IAdventureState adventureState, ICommonMapEntityFacade mapEntityFacade)
        {
            if (adventureState == null)
                throw new ArgumentNullException(nameof(adventureState));
            _adventureState = adventureState;

            _mapEntityFacade = mapEntityFacade;
        }

        public IBacteriaOwner GetOwner(int stateId, Type type)
        {
            return _adventureState.GetBacteriaOwner(stateId, type);
        }
        
        public int GetTeamIdForOwner(IBacteriaOwner owner)
        {
            // -1 is what callers get for an unmatched type, an unequipped artifact, or an artifact
            // whose commander is not found.
            var result = -1;

            // Cases are tried in order, so an owner implementing several of these interfaces gets
            // the team of the first match, such as ITroopState before ICommanderState.
            switch (owner)
            {
                case ITroopState state:
                    result = state.TeamId;
                    break;
                case ICommanderState commanderState:
                    result = commanderState.TeamId;
                    break;
                case ITeamState teamState:
                    result = teamState.Id;
                    break;
                case IResearchState research:
                    result = research.OwnerId;
                    break;
                case IMapEntityState mapEntity:
                    result = _mapEntityFacade.GetOwningTeamId(mapEntity.Id);
                    break;
                case IArtifactState artifact:
                    // OwnerId is treated as a commander id only while the artifact is equipped;
                    // otherwise the result stays -1.
                    if(artifact.IsEquipped)
                    {
                        var commander = GetCommanderFromId(artifact.OwnerId);

                        if(commander != null)
                            result = commander.TeamId;
                        else
                            Debug.LogError($"Could not find commander with id:{artifact.OwnerId} for artifact: {artifact.Id} and type: {artifact.Type}");
                    }

                    break;
            }

            return result;
        }

        private ICommanderState GetCommanderFromId(int id)
        {
            // Returns null when no commander has that id, which GetTeamIdForOwner logs.
            return _adventureState.Commanders.FirstOrDefault(x => x.Id == id);
        }
    }
}
