/*
 * Lets a human player take control of a neutral defending team in online adventure battles, undoes
 * that afterwards, and tells a client whether it is the one controlling the hostiles.
 * TrySetHumanOpponent runs a chain of gate checks. If all pass, it uses TryGetOpponentHuman to
 * rotate through eligible human clients, force-joins the chosen one to the defending team and
 * switches that team's AI off. TryResetHumanOpponent force-leaves the client and switches AI back
 * on, while IsClientFightingForHostiles only reads battle state. The attacking team's
 * LastOpponentClientId carries the rotation from one call to the next.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Common.Battle
{
    public static class HumansFightForHostilesUtility
    {
        /// <summary>
        /// Codes 0 to 7 come from TrySetHumanOpponent and TryGetOpponentHuman, 10 to 12 from
        /// TryResetHumanOpponent, and 20 to 23 from IsClientFightingForHostiles. Despite the name
        /// errorCode, several of them mark success.
        /// </summary>
        public const byte FEATURE_TURNED_OFF = 0;
        public const byte FEATURE_NOT_AVAILABLE_FOR_QUICK_BATTLES = 1;
        public const byte DEFENDING_TEAM_IS_NOT_NEUTRAL = 2;
        public const byte NOT_ONLINE_GAME = 7;
        public const byte NO_SUITABLE_OPPONENT = 3;
        public const byte PICKED_RANDOM_OPPONENT = 4;
        public const byte PICKED_NEXT_OPPONENT = 5;
        public const byte WRAPPED_AND_PICKED_FIRST_OPPONENT = 6;
        public const byte TEAM_IS_NOT_NEUTRAL = 10;
        public const byte NO_CLIENTS_IN_TEAM = 11;
        public const byte TEAM_SUCCESSFULLY_RESET = 12;
        public const byte IsClientFightingForHostiles_FEATURE_TURNED_OFF = 20;
        public const byte IsClientFightingForHostiles_DEFENDING_TEAM_IS_NOT_NEUTRAL = 21;
        public const byte IsClientFightingForHostiles_DEFENDING_TEAM_DOES_NOT_CONTAIN_CLIENT = 22;
        public const byte IsClientFightingForHostiles_SUCCESS = 23;

        /// <summary>
        /// Maps a code to a prefixed message, and any value without a case falls to the default and
        /// prints the raw number. defendingTeamId only appears in the team-related messages, so a
        /// caller with no team id can pass -1.
        /// </summary>
        private static string GetErrorCodeMessage(byte errorCode, int defendingTeamId)
        {
            string message;
            switch (errorCode)
            {
                default: message = $"HumansFightForHostiles: Unknown Error ({errorCode})"; break;

                case FEATURE_TURNED_OFF: message = $"HumansFightForHostiles: ({errorCode}) Feature is turned off, the AI will play for the hostile."; break;
                case FEATURE_NOT_AVAILABLE_FOR_QUICK_BATTLES: message = $"HumansFightForHostiles: ({errorCode}) Feature is not for quick battles, the AI will play for the hostile."; break;
                case DEFENDING_TEAM_IS_NOT_NEUTRAL: message = $"HumansFightForHostiles: ({errorCode}) The defending team {defendingTeamId} is not neutral."; break;
                case NOT_ONLINE_GAME: message = $"HumansFightForHostiles: ({errorCode}) The game is not an online game."; break;

                case NO_SUITABLE_OPPONENT: message = $"HumansFightForHostiles: ({errorCode}) Could not find a suitable opponent, so the AI will play for the hostile instead."; break;
                case PICKED_RANDOM_OPPONENT: message = $"HumansFightForHostiles: ({errorCode}) Could not find a suitable next opponent, picking a random opponent instead."; break;
                case PICKED_NEXT_OPPONENT: message = $"HumansFightForHostiles: ({errorCode}) Picked next opponent in list."; break;
                case WRAPPED_AND_PICKED_FIRST_OPPONENT: message = $"HumansFightForHostiles: ({errorCode}) Wrapped around list and picked the first again."; break;

                case TEAM_IS_NOT_NEUTRAL: message = $"HumansFightForHostiles: ({errorCode}) The defending team {defendingTeamId} is not neutral."; break;
                case NO_CLIENTS_IN_TEAM: message = $"HumansFightForHostiles: ({errorCode}) The defending team {defendingTeamId} contains no clients to clear."; break;
                case TEAM_SUCCESSFULLY_RESET: message = $"HumansFightForHostiles: ({errorCode}) The defending team {defendingTeamId} was successfully cleared."; break;

                case IsClientFightingForHostiles_FEATURE_TURNED_OFF: message = $"HumansFightForHostiles: ({errorCode}) Feature is turned off, no popup message will be shown."; break;
                case IsClientFightingForHostiles_DEFENDING_TEAM_IS_NOT_NEUTRAL: message = $"HumansFightForHostiles: ({errorCode}) The defending team is not neutral, no popup message will be shown."; break;
                case IsClientFightingForHostiles_DEFENDING_TEAM_DOES_NOT_CONTAIN_CLIENT: message = $"HumansFightForHostiles: ({errorCode}) The defending team does not contain this client, no popup message will be shown."; break;
                case IsClientFightingForHostiles_SUCCESS: message = $"HumansFightForHostiles: ({errorCode}) This client is controlling the defending neutral team, a popup will be shown."; break;
            }

            return message;
        }

        public static bool TrySetHumanOpponent(IServerTeamManager serverTeamManager, IServerAdventureFacade serverAdventureFacade, ITeamState attackingTeamState, ITeamState defendingTeamState, bool isQuickBattle, out byte errorCode, out string errorMessage)
        {
            bool teamSetSuccessfully = false;

            // Checks run in a fixed order and the first failing one sets the code, so a quick
            // battle in a non-online game reports NOT_ONLINE_GAME. Only when every gate passes is
            // an opponent searched for. On that path errorCode is whatever TryGetOpponentHuman
            // set, including NO_SUITABLE_OPPONENT on failure.
            if (!serverAdventureFacade.MapSettings.HumansFightForHostiles)
            {
                errorCode = FEATURE_TURNED_OFF;
            }
            else if (serverAdventureFacade.Level.StartInfo.Mode != AdventureGameMode.Online)
            {
                errorCode = NOT_ONLINE_GAME;
            }
            else if (isQuickBattle)
            {
                errorCode = FEATURE_NOT_AVAILABLE_FOR_QUICK_BATTLES;
            }
            else if (!defendingTeamState.GetIsNeutral())
            {
                errorCode = DEFENDING_TEAM_IS_NOT_NEUTRAL;
            }
            else if (TryGetOpponentHuman(serverTeamManager, serverAdventureFacade, attackingTeamState, out int opponentClientId, out errorCode))
            {
                // Joining the client, switching the defending team's AI off and recording the
                // opponent happen together. LastOpponentClientId is what lets the next call move
                // on to a different client.
                serverTeamManager.ForceJoin(opponentClientId, defendingTeamState.Id);
                defendingTeamState.AiMode = AiMode.Off;
                attackingTeamState.LastOpponentClientId = opponentClientId;
                teamSetSuccessfully = true;
            }

            // A message is built on every path, success or not, and the return value alone tells
            // whether a human was set.
            errorMessage = GetErrorCodeMessage(errorCode, defendingTeamState.Id);
            return teamSetSuccessfully;
        }

        private static bool TryGetOpponentHuman(ITeamManager serverTeamManager, IServerAdventureFacade serverAdventureFacade, ITeamState attackingTeamState, out int newOpponentClientId, out byte errorCode)
        {
            var attackingTeam = serverTeamManager.Get(attackingTeamState.Id);
            // Eligible clients control a living team, and a team id unknown to the facade counts
            // as not alive. They must also not be computer controlled, not be the attacker's own
            // client, and not be in partnership with the attacker. Ids are de-duplicated and
            // sorted ascending so the rotation order is stable between calls.
            int[] validClientIds = serverTeamManager.All
                .Where(x => (serverAdventureFacade.Teams.Get(x.TeamID)?.IsAlive ?? false) &&
                            !x.IsComputerControlled &&
                            !x.ControlledByClient(attackingTeam.Client) &&
                            !serverAdventureFacade.Teams.IsInPartnership(attackingTeam.TeamID, x.TeamID))
                .Select(x => x.Client)
                .Distinct()
                .OrderBy(x => x)
                .ToArray();

            if (validClientIds.Length == 0)
            {
                newOpponentClientId = -1;
                errorCode = NO_SUITABLE_OPPONENT;
                return false;
            }

            int index = -1;
            // Finds where the previous opponent sits in the sorted list. The index stays -1 when
            // it isn't there, for example on a first call or after that client stopped being
            // eligible.
            for (int i = 0; i < validClientIds.Length; ++i)
            {
                if (validClientIds[i] == attackingTeamState.LastOpponentClientId)
                {
                    index = i;
                    break;
                }
            }

            // Example with eligible ids [2, 5, 9]: last opponent 5 is at index 1, so 9 is picked.
            // Last opponent 9 is at the end, so the choice wraps to 2. A last opponent of 7, or
            // none, gives a random id from the list via GetRandom.
            if (index < 0)
            {
                validClientIds.GetRandom(out newOpponentClientId);
                errorCode = PICKED_RANDOM_OPPONENT;
            }
            else if (index + 1 < validClientIds.Length)
            {
                newOpponentClientId = validClientIds[index + 1];
                errorCode = PICKED_NEXT_OPPONENT;
            }
            else
            {
                newOpponentClientId = validClientIds[0];
                errorCode = WRAPPED_AND_PICKED_FIRST_OPPONENT;
            }

            return true;
        }

        public static bool TryResetHumanOpponent(IServerTeamManager serverTeamManager, ITeamState defendingTeamState, out byte errorCode, out string errorMessage)
        {
            // A non-neutral team is the only case that returns false, and it leaves AiMode
            // unchanged.
            if (!defendingTeamState.GetIsNeutral())
            {
                errorCode = TEAM_IS_NOT_NEUTRAL;
                errorMessage = GetErrorCodeMessage(errorCode, defendingTeamState.Id);
                return false;
            }

            var team = serverTeamManager.Get(defendingTeamState.Id);
            // A neutral team with no client still returns true with NO_CLIENTS_IN_TEAM. AiMode is
            // turned back on either way, so this can be called whether or not TrySetHumanOpponent
            // found a human.
            if(!team.HasClient)
            {
                errorCode = NO_CLIENTS_IN_TEAM;
            }
            else
            {
                // Force-leaves the team's Client, reversing the ForceJoin done when the opponent
                // was set.
                serverTeamManager.ForceLeave(team.Client, team.TeamID);
                errorCode = TEAM_SUCCESSFULLY_RESET;
            }

            defendingTeamState.AiMode = AiMode.On;
            errorMessage = GetErrorCodeMessage(errorCode, defendingTeamState.Id);
            return true;
        }

        public static bool IsClientFightingForHostiles(ICommonAdventureFacade adventureFacade, ICommonBattleFacade battleFacade, int localClientId, out byte errorCode, out string errorMessage)
        {
            bool result = false;
            var defendingTeam = battleFacade.Teams.DefendingTeam;
            // Only when the feature is on, the battle's defending team is neutral and that team
            // contains localClientId does this return true, which tells the caller to show the
            // popup.
            if (!adventureFacade.MapSettings.HumansFightForHostiles)
            {
                errorCode = IsClientFightingForHostiles_FEATURE_TURNED_OFF;
                // Not Considering this NOT an error as that has led to confusion. The AI will play for the hostile if this option is turned off.
            }
            else if (!defendingTeam.GetIsNeutral())
            {
                errorCode = IsClientFightingForHostiles_DEFENDING_TEAM_IS_NOT_NEUTRAL;
                // Not Considering this an error as it just means the healers can heal
            }
            else if (!battleFacade.Teams.GetContainsClient(defendingTeam.Id, localClientId))
            {
                errorCode = IsClientFightingForHostiles_DEFENDING_TEAM_DOES_NOT_CONTAIN_CLIENT;
                // Not considering this an error as that just means you are fighting on enemies behalf
            }
            else
            {
                errorCode = IsClientFightingForHostiles_SUCCESS;
                result = true;
            }

            // -1 is passed because none of the 20 to 23 messages include a team id.
            errorMessage = GetErrorCodeMessage(errorCode, -1);
            return result;
        }
    }
}
