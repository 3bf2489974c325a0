/*
 * Loads each battle data asset through IDataLoader while the container is installed and binds it
 * under its interface, then binds the lookups built on them. The battle uses its own entity and
 * cartography manifests rather than the adventure's. Export makes the effect lookups available in
 * the server's container.
 */
using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using Zenject;

namespace SongsOfConquest.Server.Battle
{
    /// <summary>
    /// Binds the data manifests and lookups a battle reads.
    /// </summary>
    public class BattleLookupsInstaller : LookupsInstaller<BattleLookupsInstaller>
    {
        public const string SpellManifestPath = "Spells/SpellManifest";
        public const string BattleMapEntityManifestPath = "MapEntities/BattleMapEntityManifest";
        public const string CartographyManifestPath = "CartographyBattleManifest";
        public const string BattleSurroundingManifestPath = "BattleSurroundings/BattleSurroundingManifest";

        public override void InstallBindings()
        {
            // Resolved at install time, so IDataLoader must be bound in this container or a parent
            // before this installer runs.
            var dataLoader = Container.Resolve<IDataLoader>();

            BindManifests(dataLoader);
            BindManifest<ISpellManifest, SpellManifest>(dataLoader, SpellManifestPath);
            // The battle map and its entities differ from the adventure's.
            BindManifest<IMapEntityManifest, MapEntityManifest>(dataLoader, BattleMapEntityManifestPath, true);
            BindManifest<ICartographyManifest, CartographyManifest>(dataLoader, CartographyManifestPath, true);
            BindManifest<IBattleSurroundingLookup, BattleSurroundingManifest>(dataLoader, BattleSurroundingManifestPath);

            BindLookups();
            BindLookup<ISpellsLookup, SpellsLookup>();
            // A Settings that is already bound is kept; otherwise a default instance fills the
            // gap.
            if (!Container.HasBinding<MapEntityManifestRetriever.Settings>())
            {
                Container.Bind<MapEntityManifestRetriever.Settings>().FromInstance(new MapEntityManifestRetriever.Settings()).AsSingle();
            }
        }

        /// <summary>
        /// Binds in the server's container the effect lookups that the effect commands inject.
        /// </summary>
        public static void Export(DiContainer battle, DiContainer server)
        {
            // ServerBattleInstaller.Export calls this too, so its processor container also gets
            // these five lookups.
            ExportOne<IBacteriaLookup>(battle, server);
            ExportOne<ISpellManifest>(battle, server);
            ExportOne<ISpellsLookup>(battle, server);
            ExportOne<IWielderLookup>(battle, server);
            ExportOne<IBattleSurroundingLookup>(battle, server);
        }
    }
}
