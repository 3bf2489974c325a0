using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Faction;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    /// <summary>
    /// Binds the data manifests and lookups an adventure reads (effects, troop abilities, adventure
    /// map entities, artifacts, research, skills, commanders, factions and town conversion), each only when no parent container binds it already. A manifest is
    /// loaded from the game data.
    /// </summary>
    public class AdventureLookupsInstaller : Installer<AdventureLookupsInstaller>
    {
        public const string BacteriaManifestPath = "Bacterias/BacteriaManifest";
        public const string TroopAbilityManifestPath = "TroopAbilities/TroopAbilityManifest";
        public const string AdventureMapEntityManifestPath = "MapEntities/AdventureMapEntityManifest";
        public const string ArtifactManifestPath = "Artifacts/ArtifactManifest";
        public const string ResearchManifestPath = "Research/ResearchManifest";
        public const string SkillManifestPath = "Skills/SkillManifest";
        public const string SkillPoolManifestPath = "Skills/SkillPoolManifest";
        public const string WielderManifestPath = "Commanders/WielderManifest";
        public const string ConvertTownTablePath = "Adventure/ConvertTownTable";
        public const string CartographyManifestPath = "CartographyAdventureManifest";

        public override void InstallBindings()
        {
            var dataLoader = Container.Resolve<IDataLoader>();

            BindManifest<IBacteriaManifest, BacteriaManifest>(dataLoader, BacteriaManifestPath);
            BindManifest<ITroopAbilityManifest, TroopAbilityManifest>(dataLoader, TroopAbilityManifestPath);
            // The adventure's map entities are bound under the adventure's id (and for the lookups
            // that read the adventure buildings), so a battle container still binds its own battle
            // map entities.
            if (!Container.HasBindingId<IMapEntityManifest>(ContextIdentifier.Adventure))
            {
                var mapEntityManifest = LoadManifest<IMapEntityManifest, MapEntityManifest>(dataLoader, AdventureMapEntityManifestPath);
                Container.Bind<IMapEntityManifest>().WithId(ContextIdentifier.Adventure).FromInstance(mapEntityManifest).AsCached();
                Container.Bind<IMapEntityManifest>().FromInstance(mapEntityManifest).AsCached()
                    .WhenInjectedInto(typeof(FactionLookup), typeof(ResearchLookup), typeof(MapEntityManifestRetriever));
            }
            BindManifest<IArtifactManifest, ArtifactManifest>(dataLoader, ArtifactManifestPath);
            BindManifest<IResearchManifest, ResearchManifest>(dataLoader, ResearchManifestPath);
            BindManifest<ISkillManifest, SkillManifest>(dataLoader, SkillManifestPath);
            BindManifest<ISkillPoolManifest, SkillPoolManifest>(dataLoader, SkillPoolManifestPath);
            BindManifest<IWielderLookup, WielderManifest>(dataLoader, WielderManifestPath);
            BindManifest<IConvertTownTable, ConvertTownTable>(dataLoader, ConvertTownTablePath);

            BindLookup<IBacteriaLookup, BacteriaLookup>();
            BindLookup<IArtifactLookup, ArtifactLookup>();
            BindLookup<IResearchLookup, ResearchLookup>();
            BindLookup<ISkillLookup, SkillLookup>();
            BindLookup<IMenuIconFactory, MenuIconFactory>();
            BindLookup<IFactionLookup, FactionLookup>();
            BindLookup<IAdventureStateFactory, AdventureStateFactory>();
            BindLookup<IThreatLevelUtility, ThreatLevelUtility>();
            BindLookup<IWielderVault, WielderVault>();
            BindLookup<IMapEntityManifestRetriever, MapEntityManifestRetriever>();
            if (!Container.HasBinding<MapEntityManifestRetriever.Settings>())
            {
                var settings = new MapEntityManifestRetriever.Settings
                {
                    AdventureManifest = Container.ResolveId<IMapEntityManifest>(ContextIdentifier.Adventure),
                    BattleManifest = LoadManifest<IMapEntityManifest, MapEntityManifest>(dataLoader, SongsOfConquest.Server.Battle.BattleLookupsInstaller.BattleMapEntityManifestPath),
                };
                Container.Bind<MapEntityManifestRetriever.Settings>().FromInstance(settings).AsSingle();
            }
        }

        /// <summary>
        /// The adventure cartography manifest from the game data. Each adventure container binds
        /// its own, apart from the battle's.
        /// </summary>
        public static CartographyManifest LoadCartographyManifest(DiContainer container)
        {
            return container.Resolve<IDataLoader>().Load<CartographyManifest>(CartographyManifestPath);
        }

        /// <summary>
        /// Binds, in the parent (server or client) container, the lookups that the command
        /// handlers inject, resolved from the adventure container; contracts the parent already
        /// has are left alone.
        /// </summary>
        public static void Export(DiContainer adventure, DiContainer parent)
        {
            ExportOne<IBacteriaLookup>(adventure, parent);
            ExportOne<IWielderLookup>(adventure, parent);
            ExportOne<ISkillLookup>(adventure, parent);
            ExportOne<IFactionLookup>(adventure, parent);
            ExportOne<IArtifactLookup>(adventure, parent);
            ExportOne<IResearchLookup>(adventure, parent);
            ExportOne<IConvertTownTable>(adventure, parent);
        }

        /// <summary>
        /// Binds T in the parent container, resolved from the adventure container when first asked
        /// for, unless the parent already has T.
        /// </summary>
        public static void ExportOne<T>(DiContainer adventure, DiContainer parent) where T : class
        {
            if (!parent.HasBinding<T>())
            {
                parent.Bind<T>().FromMethod(_ => adventure.Resolve<T>()).AsSingle();
            }
        }

        private void BindManifest<TContract, TManifest>(IDataLoader dataLoader, string path)
            where TContract : class
            where TManifest : ScriptableObject, TContract
        {
            if (Container.HasBinding<TContract>())
            {
                return;
            }

            Container.Bind<TContract>().FromInstance(LoadManifest<TContract, TManifest>(dataLoader, path)).AsSingle();
        }

        private static TContract LoadManifest<TContract, TManifest>(IDataLoader dataLoader, string path)
            where TContract : class
            where TManifest : ScriptableObject, TContract
        {
            return dataLoader.Load<TContract>(path);
        }

        private void BindLookup<TContract, TLookup>() where TLookup : TContract
        {
            if (!Container.HasBinding<TContract>())
            {
                Container.BindInterfacesAndSelfTo<TLookup>().AsSingle();
            }
        }
    }
}
