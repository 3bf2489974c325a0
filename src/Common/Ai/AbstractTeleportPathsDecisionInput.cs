/*
 * Base for AI decision inputs that cache a set of teleport paths for each key of type TKey.
 * Subclasses pick the key type and build the paths, and pass their invalidation policies through
 * to the cache base.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    public abstract class AbstractTeleportPathsDecisionInput<TKey> : AbstractDecisionInputCache<TKey, AbstractTeleportPathsDecisionInput<TKey>.Data>
    {
        public AbstractTeleportPathsDecisionInput(List<IInvalidationPolicy<TKey>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        public class Data
        {
            /// <summary>
            /// Each inner list is one path, given as its sequence of nodes.
            /// </summary>
            public readonly List<List<TeleportPathNode>> Paths;

            public Data(List<List<TeleportPathNode>> paths)
            {
                Paths = paths;
            }
        }
    }
}
