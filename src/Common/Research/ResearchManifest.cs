/*
 * A Unity asset that lists every ResearchDefinition and finds one by Id with a linear search. When
 * enum names are generated from asset names, the word "Research" is dropped.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Research
{
    [CreateAssetMenu(fileName = "ResearchManifest", menuName = "Commanders/Research/Research manifest")]
    public class ResearchManifest : AbstractManifest<ResearchDefinition>, IResearchManifest
    {
        public IReadOnlyList<IResearchDefinition> All => _objects;

        /// <summary>
        /// Returns the first definition whose Id matches and throws if none does, so callers never
        /// get null.
        /// </summary>
        public IResearchDefinition GetDefinition(ushort Id)
        {
            for (int i = 0; i < _objects.Count; i++)
            {
                if (_objects[i].Id == Id)
                {
                    return _objects[i];
                }
            }

            throw new Exception($"Research with Id {Id} not found");
        }

        /// <summary>
        /// Removes every occurrence of "Research" from the name; for example, "FarmingResearch"
        /// becomes "Farming".
        /// </summary>
        protected override string StripNameForEnum(string name) => name.Replace("Research", string.Empty);
    }
}
