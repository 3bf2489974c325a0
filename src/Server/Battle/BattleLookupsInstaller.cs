using System;
using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Faction;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Battle
{
    /// <summary>
    /// Binds the data manifests and lookups a battle reads (effects, spells, troop abilities,
    /// battle map entities, artifacts, research, commanders and the battle cartography), each only
    /// when no parent container binds it already. A manifest is loaded from the game data.
    /// </summary>
    public class BattleLookupsInstaller : Installer<BattleLookupsInstaller>
    {
        public const string BacteriaManifestPath = "Bacterias/BacteriaManifest";
        public const string SpellManifestPath = "Spells/SpellManifest";
        public const string TroopAbilityManifestPath = "TroopAbilities/TroopAbilityManifest";
        public const string BattleMapEntityManifestPath = "MapEntities/BattleMapEntityManifest";
        public const string ArtifactManifestPath = "Artifacts/ArtifactManifest";
        public const string ResearchManifestPath = "Research/ResearchManifest";
        public const string WielderManifestPath = "Commanders/WielderManifest";
        public const string SkillManifestPath = "Skills/SkillManifest";
        public const string SkillPoolManifestPath = "Skills/SkillPoolManifest";
        public const string CartographyManifestPath = "CartographyBattleManifest";
        public const string BattleSurroundingManifestPath = "BattleSurroundings/BattleSurroundingManifest";

        public override void InstallBindings()
        {
            // Installed once per battle container; the installers of a battle scene may each ask
            // for it.
            if (Container.HasBinding<BattleLookupsInstaller>())
            {
                return;
            }
            Container.Bind<BattleLookupsInstaller>().FromInstance(this).AsSingle();

            var dataLoader = Container.Resolve<IDataLoader>();

            BindManifest<IBacteriaManifest, BacteriaManifest>(dataLoader, BacteriaManifestPath);
            BindManifest<ISpellManifest, SpellManifest>(dataLoader, SpellManifestPath);
            BindManifest<ITroopAbilityManifest, TroopAbilityManifest>(dataLoader, TroopAbilityManifestPath);
            BindManifest<IMapEntityManifest, MapEntityManifest>(dataLoader, BattleMapEntityManifestPath, true);
            BindManifest<IArtifactManifest, ArtifactManifest>(dataLoader, ArtifactManifestPath);
            BindManifest<IResearchManifest, ResearchManifest>(dataLoader, ResearchManifestPath);
            BindManifest<IWielderLookup, WielderManifest>(dataLoader, WielderManifestPath);
            BindManifest<ISkillManifest, SkillManifest>(dataLoader, SkillManifestPath);
            BindManifest<ISkillPoolManifest, SkillPoolManifest>(dataLoader, SkillPoolManifestPath);
            BindManifest<ICartographyManifest, CartographyManifest>(dataLoader, CartographyManifestPath, true);
            BindManifest<IBattleSurroundingLookup, BattleSurroundingManifest>(dataLoader, BattleSurroundingManifestPath);

            BindLookup<IBacteriaLookup, BacteriaLookup>();
            BindLookup<ISpellsLookup, SpellsLookup>();
            BindLookup<IArtifactLookup, ArtifactLookup>();
            BindLookup<IResearchLookup, ResearchLookup>();
            BindLookup<IMapEntityManifestRetriever, MapEntityManifestRetriever>();
            BindLookup<ISkillLookup, SkillLookup>();
            BindLookup<IMenuIconFactory, MenuIconFactory>();
            BindLookup<IFactionLookup, FactionLookup>();
            BindLookup<IAdventureStateFactory, AdventureStateFactory>();
            if (!Container.HasBinding<MapEntityManifestRetriever.Settings>())
            {
                Container.Bind<MapEntityManifestRetriever.Settings>().FromInstance(new MapEntityManifestRetriever.Settings()).AsSingle();
            }
        }

        /// <summary>
        /// Binds, in the server's container, the effect lookups that the effect commands inject,
        /// resolved from the battle container; contracts the server already has are left alone.
        /// </summary>
        public static void Export(DiContainer battle, DiContainer server)
        {
            ExportOne<IBacteriaLookup>(battle, server);
            ExportOne<ISpellManifest>(battle, server);
            ExportOne<ISpellsLookup>(battle, server);
            ExportOne<IWielderLookup>(battle, server);
            ExportOne<IBattleSurroundingLookup>(battle, server);
        }

        private static void ExportOne<T>(DiContainer battle, DiContainer server) where T : class
        {
            if (!server.HasBinding<T>())
            {
                server.Bind<T>().FromMethod(_ => battle.Resolve<T>()).AsSingle();
            }
        }

        /// <summary>
        /// A battle's own manifest (battleOnly: the battle map and its entities differ from the
        /// adventure's) is bound in the battle container even when a parent binds another one.
        /// </summary>
        private void BindManifest<TContract, TManifest>(IDataLoader dataLoader, string path, bool battleOnly = false)
            where TContract : class
            where TManifest : ScriptableObject, TContract
        {
            if (!battleOnly && Container.HasBinding<TContract>())
            {
                return;
            }

            Container.Bind<TContract>().FromInstance(dataLoader.Load<TContract>(path)).AsSingle();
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
