using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Tools
{
    /// <summary>
    /// Builds the enum of a list of assets, keeping the ids saved in the GUID2Id list.
    /// </summary>
    public static class AbstractManifestUtilities<T> where T : UnityEngine.Object
    {
        public static IndexEnumGenerator GenerateEnumForList(ref List<T> objects, List<GUID2Id> guid2Ids, string enumName, UnityEngine.Object owner, Func<string, string> stripNameForEnum)
        {
            var generator = new IndexEnumGenerator();
            if (string.IsNullOrWhiteSpace(enumName) || enumName == "INVALID")
            {
                Debug.LogError($"No enum name set for the list of {typeof(T).Name}; no enum generated", owner);
                return generator;
            }

            // Ids are never reused, so an asset removed and added again cannot take another's value.
            int nextId = guid2Ids.Count == 0 ? 1 : guid2Ids.Max(x => x.Id) + 1;
            foreach (var entry in objects)
            {
                // Empty slots keep their position in the list but get no enum member.
                if (entry == null)
                {
                    continue;
                }

                var saved = guid2Ids.FirstOrDefault(x => x.Guid == entry.name);
                if (saved == null)
                {
                    saved = new GUID2Id(entry.name, nextId++);
                    guid2Ids.Add(saved);
                }

                generator.AddPublicConstantMember(stripNameForEnum(entry.name), saved.Id);
            }

            Debug.Log($"Generated enum {enumName} with {generator.Members.Count} members", owner);
            return generator;
        }
    }
}
