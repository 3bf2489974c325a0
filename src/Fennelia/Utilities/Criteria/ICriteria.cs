/*
 * Contracts for evaluating game criteria. A collection holds groups and a logical operator, each
 * group holds entries and its own operator, and an entry yields target criteria that can be
 * inverted. IGameCriteria has a check for each level, the entry one also reporting a formula. The
 * variable manager finds variables by identifier with a type, commander reference or team id, and
 * a provider lists them all.
 */
using System.Collections.Generic;
using SongsOfConquest.Common;

namespace Fennelia.Utilities.Criteria
{
    public interface IGameCriteria
    {
        bool Check(int currentWielderId, int currentMapEntityId, IGameCriteriaCollection collection);
        bool Check(int currentWielderId, int currentMapEntityId, LogicalOperators logicalOperator, IEnumerable<IGameCriteriaEntry> entries);
        bool Check(int currentTeamId, int currentWielderId, int currentMapEntityId, IGameCriteriaEntry entry, out string formula);
    }

    public interface IGameCriteriaVariableManager
    {
        GameCriteriaVariable Get(string identifier, GameCriteriaVariableType type, string typeIdentifier);
        GameCriteriaVariable Get(string identifier, CommanderReference reference);
        GameCriteriaVariable Get(string identifier, int teamId);
    }

    public interface ITargetCriteria
    {
        bool Invert { get; }
    }

    public interface IGameCriteriaEntry
    {
        ITargetCriteria GetTargetCriteria();
    }

    public interface IGameCriteriaCollectionGroup
    {
        LogicalOperators LogicalOperator { get; }
        IEnumerable<IGameCriteriaEntry> Entries { get; }
    }

    public interface IGameCriteriaCollection
    {
        LogicalOperators LogicalOperator { get; }
        IEnumerable<IGameCriteriaCollectionGroup> Groups { get; }
    }

    public interface IGameCriteriaVariableProvider
    {
        List<GameCriteriaVariable> AllGameCriteriaVariables { get; }
    }
}
