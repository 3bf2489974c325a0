/*
 * Manifest asset for battle-only commander definitions that returns its whole list or one
 * definition matched by commander name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.BattleOnly
{
    [CreateAssetMenu(fileName = "BattleOnlyCommanderManifest", menuName = "Commanders/BattleOnly/BattleOnly commander definition manifest")]
    public class BattleOnlyCommanderManifest : AbstractManifest<BattleOnlyCommanderDefinition>, IBattleOnlyCommanderManifest
    {
        public IEnumerable<BattleOnlyCommanderDefinition> GetAll()
        {
            return _objects;
        }

        public BattleOnlyCommanderDefinition GetDefinition(string commanderName)
        {
            // SingleOrDefault throws if two definitions share the name and returns null if none
            // matches, which the next check turns into an exception naming the commander, so
            // callers never receive null.
            var definition = _objects.SingleOrDefault(x => commanderName == x.Reference.Name);
            if (definition == null)
            {
                throw new Exception("Could not find commander definition for: " + commanderName);
            }

            return definition;
        }
    }
}
