/*
 * Indexes which map buildings sell which research, and which research stack each research belongs
 * to, then answers detail, building, stack and tier queries from those caches. The caches are
 * filled only in Initialize, which Zenject calls through IInitializable. Before that, GetDetails
 * reports the building as "Unknown", GetResearchForBuilding returns an empty list, GetStack
 * returns null and GetTier returns 0. Definitions themselves always come from the research
 * manifest.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.GameActions;
using Zenject;

namespace SongsOfConquest.Common.Research
{
    public class ResearchLookup : IResearchLookup, IInitializable
    {
        IResearchManifest _researchManifest;
        IBacteriaLookup _bacteriaLookup;
        IMapEntityManifest _adventureMapEntityManifest;

        /// <summary>
        /// A research sold by several buildings keeps all of them in blueprint order. A building
        /// that lists the same research twice is added twice.
        /// </summary>
        Dictionary<ResearchTypes, List<AdventureMapEntities>> _researchBuildingCache = new Dictionary<ResearchTypes, List<AdventureMapEntities>>();
        /// <summary>
        /// Holds one stack per research: the first one found during Initialize.
        /// </summary>
        Dictionary<ResearchTypes, ResearchStack> _researchStackCache = new Dictionary<ResearchTypes, ResearchStack>();

        [Inject]
        public ResearchLookup(IResearchManifest researchManifest, IBacteriaLookup bacteriaLookup, IMapEntityManifest mapEntityManifest)
        {
            _researchManifest = researchManifest;
            _bacteriaLookup = bacteriaLookup;
            _adventureMapEntityManifest = mapEntityManifest;
        }

        public void Initialize()
        {
            // Only blueprints with an action provider component that has at least one
            // BuyResearchActionProvider are indexed.
            foreach (var mapEntityBlueprint in _adventureMapEntityManifest.GetAllBlueprints().Where(x => x.HasComponentBlueprint<ActionProviderComponent>() && x.GetComponentBlueprint<ActionProviderComponent>().ActionProviders.Any(y => y is BuyResearchActionProvider)))
            {
                var id = (AdventureMapEntities)mapEntityBlueprint.Id;
                var providers = mapEntityBlueprint.GetComponentBlueprint<ActionProviderComponent>().ActionProviders.Where(x => x is BuyResearchActionProvider).ToList();
                var researches = providers.SelectMany(y => ((BuyResearchActionProvider) y).GetAll());
                // Collects the stacks of every category across all of this building's research
                // providers, so a research can be matched to a stack from any of them.
                var stacks = providers.SelectMany(y => ((BuyResearchActionProvider) y).Categories).SelectMany(y => y.Stacks).ToList();

                foreach (var type in researches)
                {
                    if (_researchBuildingCache.ContainsKey(type))
                    {
                        _researchBuildingCache[type].Add(id);
                    }
                    else
                    {
                        _researchBuildingCache.Add(type, new List<AdventureMapEntities> { id });
                    }

                    // A research already given a stack by an earlier building keeps it. A research
                    // found in no stack simply has no entry.
                    if (!_researchStackCache.ContainsKey(type))
                    {
                        var researchStack = stacks.FirstOrDefault(x => x.Contains(type));

                        if (researchStack != null)
                        {
                            _researchStackCache.Add(type, researchStack);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The manifest throws if the type has no definition; GetDetails behaves the same way.
        /// </summary>
        public IResearchDefinition GetDefinition(ResearchTypes type)
        {
            return _researchManifest.GetDefinition((ushort)type);
        }

        public ResearchDetails GetDetails(IResearchState state)
        {
            return GetDetails(state.Type);
        }

        public ResearchDetails GetDetails(ResearchTypes type)
        {
            var definition = _researchManifest.GetDefinition((ushort)type);

            // The enum default 0 stands for "no building" and becomes the "Unknown" name key
            // below. Only the first cached building is used for the name.
            var buildingType = default(AdventureMapEntities);
            if (_researchBuildingCache.ContainsKey(type))
            {
                buildingType = _researchBuildingCache[type].First();
            }
            
            var researchMapEntityNameKey = buildingType == 0 ? "Unknown" : _adventureMapEntityManifest.GetBlueprint((ushort) buildingType).NameKey;

            return new ResearchDetails
            {
                Type = type,
                Description = new DescriptionDetails()
                {
                    NameKey = definition.NameKey,
                    DescriptionKey = definition.DescriptionKey,
                    Icon = definition.Icon,
                    Amount = 1
                },
                Cost = new CostDetails
                {
                    Cost = definition.Requirements.Cost
                },
                RequiredResearch = definition.Requirements.RequiredResearch.Where(x=>x != type).Select(GetDetails).ToList(),
                ResearchMapEntityNameKey = researchMapEntityNameKey,
                Bacterias = definition.Bacterias.Select(x => _bacteriaLookup.GetDetails(x.BacteriaType, x.DurationType, x.DurationLength, new BacteriaCasterInformation()
                {
                    ScalingLevel = 1
                })).ToList()
            };
        }

        /// <summary>
        /// Does a linear scan of the whole cache and returns every research whose building list
        /// contains this building.
        /// </summary>
        public List<ResearchTypes> GetResearchForBuilding(AdventureMapEntities building)
        {
            return _researchBuildingCache.Where(researchPair => researchPair.Value.Contains(building)).Select(researchPair => researchPair.Key).ToList();
        }

        public ResearchStack GetStack(ResearchTypes type)
        {
            if (!_researchStackCache.TryGetValue(type, out var toReturn)) return null;

            return toReturn;
        }

        /// <summary>
        /// A research outside any stack reports tier 0.
        /// </summary>
        public int GetTier(ResearchTypes type)
        {
            var researchStack = GetStack(type);

            return researchStack != null ? researchStack.GetTier(type) : 0;
        }
    }
}
