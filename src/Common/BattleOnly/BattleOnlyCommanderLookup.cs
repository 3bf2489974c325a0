/*
 * Injected lookup that forwards every query to the battle-only commander manifest, returning
 * either all definitions or the one matching a reference's name.
 */
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.BattleOnly
{
    public class BattleOnlyCommanderLookup : IBattleOnlyCommanderLookup
    {
        private IBattleOnlyCommanderManifest _commanderManifest;
        
        [Inject]
        public BattleOnlyCommanderLookup(IBattleOnlyCommanderManifest commanderManifest)
        {
            _commanderManifest = commanderManifest;
        }
        
        public IEnumerable<BattleOnlyCommanderDefinition> GetAll()
        {
            return _commanderManifest.GetAll();
        }

        public BattleOnlyCommanderDefinition Get(CommanderReference reference)
        {
            // Only the reference's name is used, and a missing name surfaces as the manifest's
            // exception rather than as null.
            return _commanderManifest.GetDefinition(reference.Name);
        }
    }
}
