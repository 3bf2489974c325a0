/*
 * Resets one team's lobby state and then applies the current map's forced settings in a fixed
 * order. The executor first returns the team to human control. It then layers the map's forced AI,
 * name, faction, colour and partnership entries on top, and later steps can override earlier ones.
 * Outside the Loading state, player settings and partnership are rebuilt from defaults; in Loading
 * they are kept. Name, colour and computer control are pushed to the network team manager only
 * when the executor runs on the server.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Localization;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class ResetTeamLobbyCommand : ICommandContainer
    {
        /// <summary>
        /// Carries only the team id; the executor derives everything else from the current map and
        /// lobby state.
        /// </summary>
        public class Response : ICommandResponse
        {
            public int                    TeamId;
            public Response(int teamId)
            {
                TeamId = teamId;
            }
        }


        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonLobbyFacade                                      _lobbyFacade;
            [Inject] private ILocalizationHandler                                    _localization;
            [Inject] private IAiAdventureDifficultySettings                          _aiAdventureDifficultySettings;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var networkTeam = _lobbyFacade.GetNetworkTeam(response.TeamId);
                var state       = _lobbyFacade.GetTeamState(response.TeamId);
                // An unknown team id ends the reset quietly and leaves any state untouched.
                if (networkTeam == null || state == null)
                {
                    return;
                }

                // Reset to human control by default
                state.AiMode = AiMode.Off;

                // Override settings on forced teams
                var forcedAi = _lobbyFacade.CurrentMap.ForcedAis.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                // The property pattern matches only a non-null entry whose IsForced is true, so a
                // team listed with IsForced false stays human.
                if (forcedAi is { IsForced: true })
                {
                    state.AiMode = AiMode.On;
                    var difficulty = forcedAi.Difficulty;
                    // A map difficulty that is not an AiDifficulty member is logged and replaced
                    // by the settings' default, so the state never holds an undefined enum value.
                    if (!System.Enum.IsDefined(typeof(AiDifficulty), difficulty))
                    {
                        var defaultDifficulty = _aiAdventureDifficultySettings.GetDefaultDifficulty();
                        Debug.LogError($"Could not find a difficulty to set in AI with value:{difficulty}." +
                                       $" Probably because of outdated MapFormat or new type of AI difficulty! " +
                                       $"Setting to {defaultDifficulty}");
                        difficulty = defaultDifficulty;
                    }
                    state.AiDifficulty = difficulty;

                    // In Loading this reuses the team's stored name if the team is found;
                    // otherwise a newly generated name is used.
                    SetName(info, state, GetGeneratedOrDefaultName(state.Id), networkTeam);

                }
                
                // In Loading the existing PlayerSettings object is kept as it is; every other
                // state starts from a fresh LobbyPlayerSettings.
                if (_lobbyFacade.StateType != LobbyStateType.Loading)
                {
                    state.PlayerSettings = new LobbyPlayerSettings();
                }

                // Runs after the possible reset, so an AI team's settings reflect its difficulty
                // even when the old settings object is reused during Loading.
                if (state.AiMode == AiMode.On)
                {
                    state.PlayerSettings.SetFromAiDifficulty(_aiAdventureDifficultySettings, state.AiDifficulty);
                }
                // The cast assumes the facade is the server facade whenever isServer is true.
                if (info.isServer)
                {
                    ((IServerLobbyFacade)_lobbyFacade).NetworkTeamManager.SetComputerControlled(response.TeamId, state.AiMode != AiMode.Off);
                }

                var forcedName = _lobbyFacade.CurrentMap.ForcedNames.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                // Runs after the forced-AI block, so a forced name replaces the generated AI name.
                if (forcedName != null)
                {
                    SetName(info, state, forcedName.Name, networkTeam);
                }
                
                var forcedFaction = _lobbyFacade.CurrentMap.ForcedFactions.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                if (forcedFaction != null)
                {
                    state.FactionIndex      = forcedFaction.Faction.FactionIndex;
                    // Whenever the map forces a faction, the starting commander is also reset to
                    // Random.
                    state.StartingCommander = CommanderReference.Random;
                }

                var forcedTeamColor = _lobbyFacade.CurrentMap.ForcedTeamColors.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                // The flag is cleared first so a team without a forced colour ends unlocked. An
                // entry with TeamColor.Default still applies its colour index but leaves the flag
                // false.
                state.IsColorForced = false;
                if (forcedTeamColor != null)
                {
                    SetColor(info, networkTeam, forcedTeamColor.Color.GetTeamColorIndex());
                    state.IsColorForced = forcedTeamColor.Color != TeamColor.Default;
                }

                // Set forced partnerships
                var forcedPartnership = _lobbyFacade.CurrentMap.ForcedPartnerships.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                // The forced enum value is cast directly to PartnershipIndex. Without one, teams
                // outside Loading get their own id, so each team starts in its own partnership. In
                // Loading the previous index is kept.
                if (forcedPartnership != null && forcedPartnership.Partnership != ForcedPartnershipSetting.NotForced)
                {
                    state.PartnershipIndex = (int)forcedPartnership.Partnership;
                }
                else if(_lobbyFacade.StateType != LobbyStateType.Loading)
                {
                    state.PartnershipIndex = state.Id;
                }
            }

            /// <summary>
            /// In Loading it returns the matching team's StoredName. If there is no match, or
            /// outside Loading, it passes every team's stored name (this team's included) to
            /// NameGenerator.
            /// </summary>
            private string GetGeneratedOrDefaultName(int teamId)
            {

                if (_lobbyFacade.StateType == LobbyStateType.Loading)
                {
                    var otherTeamState = _lobbyFacade.AllTeams.FirstOrDefault(x => x.Id == teamId);
                    if (otherTeamState != null)
                    {
                        return otherTeamState.StoredName;
                    }
                }
             

                var names = new List<string>();
                foreach (var otherTeamState in _lobbyFacade.AllTeams)
                {
                    names.Add(otherTeamState.StoredName);
                }

                return NameGenerator.GetPlayerName(_localization, names);
            }
            
            /// <summary>
            /// Stores the name on every peer, but mirrors it to the network team only on the
            /// server.
            /// </summary>
            private void SetName(ExecutorInfo info, ILobbyTeamState teamState, string name, ITeam networkTeam)
            {
                teamState.StoredName = name;

                if (info.isServer)
                {
                    ((IServerLobbyFacade)_lobbyFacade).NetworkTeamManager.SetName(networkTeam.TeamID, name);
                }
                
            }

            /// <summary>
            /// The colour lives only in the network team manager, so non-server executors return
            /// without doing anything.
            /// </summary>
            private void SetColor(ExecutorInfo info, ITeam networkTeam, int color)
            {
                if (!info.isServer)
                {
                    return;
                }

                ((IServerLobbyFacade)_lobbyFacade).NetworkTeamManager.SetColor(networkTeam.TeamID, color);


                return;
            }
        }
    }
}
