/*
 * Declares battle team bookkeeping: the current, attacking and defending teams, all teams with
 * their count, lookup by id, which network client holds a team, and the attacker's post-battle
 * actions, with Add and Clear to build the set.
 */
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Battle.Facade
{
    public interface ICommonBattleTeamFacade
    {
        ITeamState Current { get; }

        ITeamState AttackingTeam { get; }

        ITeamState DefendingTeam { get; }

        PostBattleAction[] AttackerPostBattleActions { get; }

        ITeamState[] All { get; }

        int Count { get; }

        ITeamState Get(int id);
        bool GetContainsClient(int id, int clientID);

        int GetClientForTeam(int teamId);

        bool HasClient(int teamId);

        void Add(ITeamState team);

        void Clear();
    }
}
