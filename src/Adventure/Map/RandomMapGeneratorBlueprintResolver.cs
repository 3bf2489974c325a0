/*
 * Turns a JSON blueprint text into an IRandomMapGeneratorBlueprint for the random map generator.
 * Resolve parses the text once and passes the root token down through name, starting resources and
 * regions. Each region is split into entries, and each entry into objects, location, directions,
 * distance, guard settings and optional children. Every converter reports through a bool plus an
 * error message; the first failure stops the walk and returns upward, with its message prefixed by
 * each level that sees it.
 */
using System;
using System.Linq;
using Fennelia.MapGenerator;
using Newtonsoft.Json.Linq;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;

// ReSharper disable ForCanBeConvertedToForeach

namespace SongsOfConquest.Adventure.Map
{
    /// <summary>
    /// All members are static and share no state; data moves only through the token passed down and
    /// the out parameters.
    /// </summary>
    public class RandomMapGeneratorBlueprintResolver
    {
        /// <summary>
        /// Returns true with a built blueprint and an empty message, or false with blueprint left
        /// null and the message of the first failing step. The steps run in order: name, then
        /// starting resources, then regions.
        /// </summary>
        public static bool Resolve(string identifier, string json, out IRandomMapGeneratorBlueprint blueprint, out string errorMessage)
        {
            // Malformed JSON throws from Newtonsoft here rather than turning into a false result
            // with a message.
            var token = JToken.Parse(json);
            blueprint = null;

            if (!TryConvertName(token, out var name, out errorMessage))
            {
                return false;
            }

            // Optional keys: true and "0.0" are the fallbacks handed to TryGetValue for enabled
            // and version, and neither read can fail the blueprint.
            var enabled = token.TryGetValue("enabled", true);
            var version = token.TryGetValue("version", "0.0");
            
            if (!TryConvertStartingResource(token, out var startingResources, out errorMessage))
            {
                return false;
            }

            if (!TryConvertRegions(token, out var regions, out errorMessage))
            {
                return false;
            }

            blueprint = new RandomMapGeneratorBlueprint(identifier, name, enabled, version, startingResources, regions);
            errorMessage = string.Empty;
            return true;
        }

        private static bool TryConvertName(JToken parentToken, out string name, out string errorMessage)
        {
            // Only the presence of "name" is checked; its value is taken with Value<string>() as
            // it stands.
            var nameToken = parentToken["name"];
            if (nameToken == null)
            {
                name = string.Empty;
                errorMessage = "Missing name";
                return false;
            }

            name = nameToken.Value<string>();
            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Always returns true. Each amount has its own fallback (5000 gold, 5 stone, 5 wood, 0 for
        /// the other three), and JSON keys are matched case-sensitively, so Glimmerweave is read
        /// from "glimmerWeave" with a capital W.
        /// </summary>
        private static bool TryConvertStartingResource(JToken parentToken, out TeamResourcesState startingResources, out string errorMessage)
        {
            var token = parentToken["startingResources"];
            // The nested initializers set Amount on the existing Gold, Stone and other members of
            // the new state instead of assigning new objects to them.
            startingResources = new TeamResourcesState
            {
                Gold =
                {
                    Amount = token.TryGetValue("gold", 5000)
                },
                Stone =
                {
                    Amount = token.TryGetValue("stone", 5)
                },
                Wood =
                {
                    Amount = token.TryGetValue("wood", 5)
                },
                AncientAmber =
                {
                    Amount = token.TryGetValue("ancientAmber", 0)
                },
                Glimmerweave =
                {
                    Amount = token.TryGetValue("glimmerWeave", 0)
                },
                CelestialOre =
                {
                    Amount = token.TryGetValue("celestialOre", 0)
                }
            };

            errorMessage = string.Empty;
            return true;
        }

        private static bool TryConvertRegions(JToken parentToken, out RandomMapGeneratorBlueprintRegion[] regions, out string errorMessage)
        {
            regions = Array.Empty<RandomMapGeneratorBlueprintRegion>();

            var regionsToken = parentToken["regions"];
            // A missing or empty region list still returns true, so the blueprint resolves with no
            // regions.
            if (regionsToken == null || !regionsToken.HasValues)
            {
                errorMessage = "Region list is empty";
                return true;
            }

            var list = new System.Collections.Generic.List<RandomMapGeneratorBlueprintRegion>();
            // Regions are converted in document order. The first region that fails aborts the
            // whole list, so no partial array is returned.
            foreach (var item in regionsToken.Children())
            {
                if (TryConvertRegion(item, out var region, out errorMessage))
                {
                    list.Add(region);
                }
                else
                {
                    // Prefixes are stacked, so a bad entry surfaces as "Could not convert region:
                    // Could not convert entry: ...".
                    errorMessage = "Could not convert region: " + errorMessage;
                    return false;
                }
            }

            regions = list.ToArray();
            errorMessage = string.Empty;
            return true;
        }

        private static bool TryConvertRegion(JToken parentToken, out RandomMapGeneratorBlueprintRegion region, out string errorMessage)
        {
            // Out parameters must be set on every return path, so an empty region is assigned up
            // front; its fields are filled only after all entries convert.
            region = new RandomMapGeneratorBlueprintRegion();

            var identifierToken = parentToken["identifier"];
            if (identifierToken == null)
            {
                errorMessage = "Missing region identifier";
                return false;
            }
            
            var entriesToken = parentToken["entries"];
            if (entriesToken == null)
            {
                errorMessage = "Missing region entries";
                return false;
            }

            // Unlike the region list, an entry list that is present but empty fails the region.
            if (!entriesToken.HasValues)
            {
                errorMessage = "region entries has no values";
                return false;
            }

            var entryList = new System.Collections.Generic.List<RandomMapGeneratorBlueprintEntry>();
            foreach (var item in entriesToken.Children())
            {
                if (TryConvertEntry(item, out var entry, out errorMessage))
                {
                    entryList.Add(entry);
                }
                else
                {
                    errorMessage = "Could not convert entry: " + errorMessage;
                    return false;
                }
            }

            // The optional fields fallback, iterations and shuffle are read with fallbacks and
            // cannot fail the region.
            region.id = identifierToken.Value<string>();
            region.fallback = parentToken.TryGetValue("fallback", string.Empty);
            region.iterations = parentToken.TryGetValue("iterations", 1);
            region.shuffle = parentToken.TryGetValue("shuffle", false);
            region.entries = entryList.ToArray();
            
            errorMessage = string.Empty;
            return true;
        }
        
        /// <summary>
        /// Accepts either an array of entity names or a single name, matched to
        /// AdventureMapEntities ignoring case. A null token, meaning no "objects" key, fails, so
        /// every entry and every child must list objects.
        /// </summary>
        private static bool TryParseObjects(JToken token, out AdventureMapEntities[] objects, out string errorMessage)
        {
            if (token == null)
            {
                objects = null;
                errorMessage = "Missing objects";
                return false;
            }

            if (token.HasValues)
            {
                // In the array branch an unknown name is recorded here, and the call fails with the
                // offending text once all names have been read.
                var didFindInvalidObject = string.Empty;

                // Every name is still read after a bad one. None is only a placeholder, because
                // the array is thrown away on failure; if several names are bad, the message names
                // the last one.
                objects = token.Values<string>()
                    .Select(x =>
                    {
                        if (Enum.TryParse<AdventureMapEntities>(x, ignoreCase: true, out var result))
                        {
                            return result;
                        }

                        didFindInvalidObject = "Entry contained invalid object: " + x;
                        return AdventureMapEntities.None;
                    })
                    .ToArray();

                if (!string.IsNullOrEmpty(didFindInvalidObject))
                {
                    objects = null;
                    errorMessage = didFindInvalidObject;
                    return false;
                }

                errorMessage = string.Empty;
                return true;
            }
            else
            {
                // In the single-string branch an unknown name fails with the offending text, as in
                // the array branch.
                var str = token.Value<string>();

                if (Enum.TryParse<AdventureMapEntities>(str, ignoreCase: true, out var result))
                {
                    objects = new[] { result };
                    errorMessage = string.Empty;
                    return true;
                }
                
                var didFindInvalidObject = "Entry contained invalid object: " + str;
                if (!string.IsNullOrEmpty(didFindInvalidObject))
                {
                    objects = null;
                    errorMessage = didFindInvalidObject;
                    return false;
                }
            }

            objects = null;
            errorMessage = "Unable to parse objects";
            return false;
        }

        private static bool TryParseDirections(JToken token, out Direction[] directions, out string errorMessage)
        {
            // Callers keep this three-direction default when "direction" is absent, because
            // TryConvertEntry and TryConvertChild both ignore the false result.
            directions = new[] { Direction.Inward, Direction.Across, Direction.Outward };
            errorMessage = string.Empty;
            
            var directionsToken = token["direction"];
            if (directionsToken != null)
            {
                if (directionsToken.HasValues)
                {
                    // Each array element is parsed on its own. An unknown name does not fail; it
                    // becomes the enum's default value, which Enum.TryParse leaves in its out
                    // parameter.
                    directions = directionsToken.Children()
                        .Select(x =>
                        {
                            Enum.TryParse(x.Value<string>(), ignoreCase: true, out Direction parsed);
                            return parsed;
                        }).ToArray();
                    
                    return true;
                }

                // A single string gives a one-element array; for example "across" becomes
                // [Direction.Across] because case is ignored.
                Enum.TryParse(directionsToken.Value<string>(), ignoreCase: true, out Direction dir);
                directions = new[] { dir };
                
                return true;
            }
            
            errorMessage = "Unable to find any directions";
            return false;
        }

        /// <summary>
        /// A missing "searchDirection" yields Outward, and an unknown name yields the enum's
        /// default. TryConvertEntry ignores the result, so this never fails an entry.
        /// </summary>
        private static bool TryParseSearchDirection(JToken token, out SearchDirection searchDirection, out string errorMessage)
        {
            var searchDirectionToken = token["searchDirection"];
            if (searchDirectionToken != null)
            {
                Enum.TryParse(searchDirectionToken.Value<string>(), ignoreCase: true, out searchDirection);
                errorMessage = string.Empty;
                return true;
            }

            searchDirection = SearchDirection.Outward;
            
            errorMessage = "Unable to find any directions";
            return false;
        }
        
        /// <summary>
        /// Only a bad "objects" value, a bad child or a one-element distance array fails an entry. Every other
        /// field falls back to a default.
        /// </summary>
        private static bool TryConvertEntry(JToken parentToken, out RandomMapGeneratorBlueprintEntry entry, out string errorMessage)
        {
            // Objects are parsed first, so an entry without valid objects fails before any other
            // field is read.
            entry = new RandomMapGeneratorBlueprintEntry();

            if (TryParseObjects(parentToken["objects"], out var objects, out errorMessage))
            {
                entry.objects = objects;
            }
            else
            {
                return false;
            }

            // Synced applies only when "type" is missing. An unrecognised name leaves the enum's
            // default, not Synced, because Enum.TryParse writes default into entry.type when it
            // fails.
            entry.type = RandomMapGeneratorBlueprintEntryType.Synced;
            var typeToken = parentToken["type"];
            if (typeToken != null)
            {
                Enum.TryParse(typeToken.Value<string>(), ignoreCase: true, out entry.type);
            }

            // Location works like directions: a missing key means [Random], an array gives one
            // value per element, and a single string gives one value.
            entry.location = new []{ RandomMapGeneratorBlueprintLocationType.Random };
            var locationToken = parentToken["location"];
            if (locationToken != null)
            {
                if (locationToken.HasValues)
                {
                    entry.location = locationToken.Children()
                        .Select(x1 =>
                        {
                            Enum.TryParse(x1.Value<string>(), ignoreCase: true, out RandomMapGeneratorBlueprintLocationType loc);
                            return loc;
                        }).ToArray();
                }
                else
                {
                    Enum.TryParse(locationToken.Value<string>(), ignoreCase: true, out RandomMapGeneratorBlueprintLocationType loc);
                    entry.location = new[] { loc };
                }
            }

            TryParseDirections(parentToken, out var directions, out _);
            entry.direction = directions;

            // x holds the minimum and y the maximum; a missing key means (0, 0).
            entry.distance = new float2(0, 0);
            var distanceToken = parentToken["distance"];
            if (distanceToken != null)
            {
                // A scalar is copied into both ends, so 3 gives (3, 3) and [2, 5] gives (2, 5).
                // [4] fails below, and with three or more values only the first two are used.
                var values = distanceToken.HasValues ? distanceToken.Values<float>().ToArray() : new[] { distanceToken.Value<float>(), distanceToken.Value<float>() };
                if (values.Length < 2)
                {
                    errorMessage = "Found distance with less than two values. It must contain both a min and max value, otherwise use single value instead of array of values.";
                    return false;
                }

                entry.distance = new float2(values[0], values[1]);
            }

            entry.SetCount(parentToken.TryGetValues("count", 1));
            entry.SetIterations(parentToken.TryGetValues("iterations", 1));
            
            entry.isClaimed = parentToken.TryGetValue("isClaimed", false);
            entry.fixedCount = parentToken.TryGetValue("fixedCount", true);
            entry.difficulty = parentToken.TryGetValues("difficulty", 0);
            entry.guardChance = parentToken.TryGetValue("guardChance", 1f);
            entry.SetGuardTiers(parentToken.TryGetEnumValues("guardTier", default(GuardTier)));

            TryParseSearchDirection(parentToken, out var searchDirection, out _);
            entry.SearchDirection = searchDirection;
            
            // TryConvertChildren returns false both when the key is absent and when a child fails.
            // The key is checked again to tell these apart, and only a failed child fails the
            // entry.
            if (TryConvertChildren(parentToken, out var children))
            {
                entry.children = children;
            }
            else if (parentToken["children"] != null)
            {
                errorMessage = "Could not convert child";
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Accepts an array of child objects or a single child object. Returns false with null when
        /// "children" is absent.
        /// </summary>
        private static bool TryConvertChildren(JToken parentToken, out RandomMapGeneratorBlueprintEntryChild[] children)
        {
            var childrenToken = parentToken["children"];
            if (childrenToken == null)
            {
                children = null;
                return false;
            }

            if (childrenToken is JArray)
            {
                // The array is sized to the JSON array and filled by position, so child order
                // matches the document.
                children = new RandomMapGeneratorBlueprintEntryChild[childrenToken.Count()];
                for (var i = 0; i < childrenToken.Count(); i++)
                {
                    // A child with bad objects fails the whole list.
                    if (!TryConvertChild(childrenToken[i], out var child))
                    {
                        children = null;
                        return false;
                    }
                    children[i] = child;
                }

                return true;
            }
            
            if (!TryConvertChild(childrenToken, out var singleChild))
            {
                children = null;
                return false;
            }
            children = new[] { singleChild };
            
            return true;
        }

        /// <summary>
        /// A child needs valid objects; its direction falls back to all three directions and its
        /// count to 1. The child's error message is dropped, so callers learn only that some child
        /// failed. Being internal, it can be called from elsewhere in the assembly.
        /// </summary>
        internal static bool TryConvertChild(JToken childToken, out RandomMapGeneratorBlueprintEntryChild child)
        {
            if (!TryParseObjects(childToken["objects"], out var objects, out string errorMessage))
            {
                child = default;
                return false;
            }

            TryParseDirections(childToken, out var directions, out errorMessage);
            
            child = new RandomMapGeneratorBlueprintEntryChild()
            {
                objects = objects,
                count = childToken.TryGetValues("count", 1),
                direction = directions
            };

            return true;
        }
    }
}
