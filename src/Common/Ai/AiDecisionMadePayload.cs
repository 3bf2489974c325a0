/*
 * Holds a serializable, read-only record of one AI decision: the round and turn, the deciding team
 * with its commanders and troops, the other teams with theirs, and the option that was selected.
 */
using System;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class AiDecisionMadePayload
    {
        public readonly int Round;
        public readonly int Turn;
        public readonly ITeamState CurrentTeam;
        public readonly ITeamState[] OtherTeams;
        public readonly ICommanderState[] CurrentCommanders;
        public readonly ICommanderState[] OtherCommanders;
        public readonly ITroopState[] CurrentTroops;
        public readonly ITroopState[] OtherTroops;
        public readonly IAiOption<IDecisionInput> SelectedOption;

        /// <summary>
        /// Assigns each argument to its field as given. The arrays are kept by reference, so later
        /// changes by the caller stay visible here, and null arguments are stored without checks.
        /// </summary>
        public AiDecisionMadePayload(int round, int turn, ITeamState currentTeam, ITeamState[] otherTeams, ICommanderState[] currentCommanders, ICommanderState[] otherCommanders, ITroopState[] currentTroops, ITroopState[] otherTroops, IAiOption<IDecisionInput> selectedOption)
        {
            Round = round;
            Turn = turn;
            CurrentTeam = currentTeam;
            OtherTeams = otherTeams;
            CurrentCommanders = currentCommanders;
            OtherCommanders = otherCommanders;
            CurrentTroops = currentTroops;
            OtherTroops = otherTroops;
            SelectedOption = selectedOption;
        }
    }
}
