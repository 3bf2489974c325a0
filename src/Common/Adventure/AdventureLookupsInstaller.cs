/*
 * Loads data assets through the container's IDataLoader and binds them, together with the lookups
 * built on them, into the adventure container. The adventure map entity manifest is loaded only
 * when nothing is yet bound under the Adventure id. It is then bound under that id, and also
 * without an id for three consumers only. The retriever settings pair that manifest with the
 * battle manifest. Export passes a fixed set of lookups from the adventure container up to its
 * parent.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Faction;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Skills;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    /// <summary>
    /// Binds the data manifests and lookups an adventure reads.
    /// </summary>
    public class AdventureLookupsInstaller : LookupsInstaller<AdventureLookupsInstaller>
    {
        public const string AdventureMapEntityManifestPath = "MapEntities/AdventureMapEntityManifest";
        public const string ConvertTownTablePath = "Adventure/ConvertTownTable";

        public override void InstallBindings()
        {
            var dataLoader = Container.Resolve<IDataLoader>();

            BindManifests(dataLoader);
            // Under the adventure's id, so a battle container still binds its own map entities.
            if (!Container.HasBindingId<IMapEntityManifest>(ContextIdentifier.Adventure))
            {
                var mapEntityManifest = dataLoader.Load<IMapEntityManifest>(AdventureMapEntityManifestPath);
                Container.Bind<IMapEntityManifest>().WithId(ContextIdentifier.Adventure).FromInstance(mapEntityManifest).AsCached();
                // WhenInjectedInto limits this id-less binding to these three types, so other code
                // that asks for an IMapEntityManifest without an id does not receive the adventure
                // one.
                Container.Bind<IMapEntityManifest>().FromInstance(mapEntityManifest).AsCached()
                    .WhenInjectedInto(typeof(FactionLookup), typeof(ResearchLookup), typeof(MapEntityManifestRetriever));
            }
            BindManifest<IConvertTownTable, ConvertTownTable>(dataLoader, ConvertTownTablePath);

            BindLookups();
            BindLookup<IThreatLevelUtility, ThreatLevelUtility>();
            BindLookup<IWielderVault, WielderVault>();
            // The settings resolve the manifest bound under the Adventure id, so this block must
            // run after the one above that binds it. The battle manifest is loaded through the
            // same data loader, from the battle installer's path.
            if (!Container.HasBinding<MapEntityManifestRetriever.Settings>())
            {
                var settings = new MapEntityManifestRetriever.Settings
                {
                    AdventureManifest = Container.ResolveId<IMapEntityManifest>(ContextIdentifier.Adventure),
                    BattleManifest = dataLoader.Load<IMapEntityManifest>(SongsOfConquest.Server.Battle.BattleLookupsInstaller.BattleMapEntityManifestPath),
                };
                Container.Bind<MapEntityManifestRetriever.Settings>().FromInstance(settings).AsSingle();
            }
        }

        /// <summary>
        /// Binds in the parent container the lookups that the command handlers inject.
        /// </summary>
        public static void Export(DiContainer adventure, DiContainer parent)
        {
            // Each call names one interface to pass from the adventure container to the parent; a
            // lookup not listed here is not exported.
            ExportOne<IBacteriaLookup>(adventure, parent);
            ExportOne<IWielderLookup>(adventure, parent);
            ExportOne<ISkillLookup>(adventure, parent);
            ExportOne<IFactionLookup>(adventure, parent);
            ExportOne<IArtifactLookup>(adventure, parent);
            ExportOne<IResearchLookup>(adventure, parent);
            ExportOne<IConvertTownTable>(adventure, parent);
        }
    }
}
