/*
 * Looks up criteria variables by identifier, type and type identifier in the provider's shared
 * list, creating and registering a zero-valued one when none matches. The convenience overloads
 * build the key for a wielder or a team.
 */
using System.Linq;
using SongsOfConquest.Common;
using UnityEngine.Scripting;

namespace Fennelia.Utilities.Criteria
{
    [Preserve]
    public class GameCriteriaVariableManager : IGameCriteriaVariableManager
    {
        private readonly IGameCriteriaVariableProvider _provider;

        public GameCriteriaVariableManager(IGameCriteriaVariableProvider provider)
        {
            _provider = provider;
        }
        
        public GameCriteriaVariable Get(string identifier, GameCriteriaVariableType type, string typeIdentifier)
        {
            // SingleOrDefault throws on duplicate keys. Because a variable is added here only when
            // none matched, this method alone never creates duplicates.
            var variable =  _provider.AllGameCriteriaVariables.SingleOrDefault(x => x.identifier == identifier && x.type == type && x.typeIdentifier == typeIdentifier);
            if (variable != null)
            {
                return variable;
            }
            
            variable = new GameCriteriaVariable(identifier, type, typeIdentifier);
            // Adding to the provider's list means later lookups with the same key return this same
            // instance.
            _provider.AllGameCriteriaVariables.Add(variable);
            return variable;
        }

        /// <summary>
        /// Wielder variables are keyed by the commander reference's Name.
        /// </summary>
        public GameCriteriaVariable Get(string identifier, CommanderReference reference) => Get(identifier, GameCriteriaVariableType.Wielder, reference.Name);
        /// <summary>
        /// Team variables are keyed by the team id as text, so team 3 uses "3".
        /// </summary>
        public GameCriteriaVariable Get(string identifier, int teamId) => Get(identifier, GameCriteriaVariableType.Team, teamId.ToString());
    }
}
