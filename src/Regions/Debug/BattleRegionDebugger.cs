/*
 * Builds debug text for the battle-map region under a tile by supplying the base debugger with
 * regions and the map from the battle region manager and the client battle facade. The header is
 * rebuilt when the region or tile changes, and the body only when the region changes, with the
 * body cached in _bodyText. Path search returns an empty sequence for every pair of regions. A
 * pre-delete event resets CurrentRegionId to -1 so the next update rebuilds the body.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fennelia.Collections;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace SongsOfConquest.Regions.Debug
{
    public class BattleRegionDebugger : AbstractRegionDebugger<BattleRegionData>
    {
        [Inject] IRegionManager<BattleRegionData> _regionManager;
        [Inject] ILocalizationHandler _localizationHandler;
        [Inject] IClientBattleFacade _facade;

        [Inject] 
        protected override void Initialize()
        {
            _regionManager.OnRegionPreDelete += HandleRegionPredelete;
            base.Initialize();
        }

        protected override void OnDestroy()
        {
            // _regionManager is null if injection never ran, so it is checked before
            // unsubscribing.
            if (_regionManager != null) _regionManager.OnRegionPreDelete -= HandleRegionPredelete;
        }

        protected override Dictionary<int, IRegion<BattleRegionData>> GetAllRegions()
        {
            return _regionManager.Data.All;
        }

        protected override IRegion<BattleRegionData> GetRegion(Vector2Int position)
        {
            return _regionManager.Data.GetRegion(position);
        }

        protected override IEnumerable<RegionPathNode<BattleRegionData>> FindPath(IRegion<BattleRegionData> from, IRegion<BattleRegionData> to, Vector2Int targetPosition)
        {
            // Every caller gets an empty path on a battle map, whatever the two regions are.
            return Enumerable.Empty<RegionPathNode<BattleRegionData>>();
        }

        protected override MapFormat GetMap()
        {
            return _facade.Level.GetMap();
        }

        protected override void UpdateDebugText(IRegion<BattleRegionData> region, Vector2Int currentTilePosition)
        {
            bool headerChanged = false;
            bool bodyChanged = false;
            
            // A region change invalidates header and body; a tile change within the same region
            // invalidates only the header.
            if (CurrentRegionId != region.Id)
            {
                CurrentRegionId = region.Id;
                headerChanged = true;
                bodyChanged = true;
            }

            if (CurrentTilePosition != currentTilePosition)
            {
                CurrentTilePosition = currentTilePosition;
                headerChanged = true;
            }

            if (!headerChanged)
                return;
            
            var header = new StringBuilder();
            header.AppendLine($"Region: {region.Id} ({currentTilePosition.x}, {currentTilePosition.y})");
            header.AppendLine($"Room: {region.Room.Id}. Regions In Room: {region.Room.NumberOfRegions}");
            header.AppendLine($"Tiles: {region.Tiles.Length}");
            
            // Width and height count both ends, so Min x 2 and Max x 4 give Width 3.
            var width = region.Max.x - region.Min.x + 1;
            var height = region.Max.y - region.Min.y + 1;
            
            header.AppendLine($"Width: {width} Height: {height}");
            
            if (bodyChanged)
            {
                var body = new StringBuilder();

                // Battle regions show no door section; the body lists edges, troops and entities.
                if (region.Edges.Count > 0)
                {
                    body.AppendLine("Edges:");
                    foreach (var edge in region.Edges)
                    {
                        var extracted = RegionUtilities.ExtractEdgeData(edge.Hash);
                        body.AppendLine($"\t{edge.Hash} ({extracted.X}, {extracted.Y} Length: {extracted.Length})");
                    }
                }

                if (region.Data.Troops.Count > 0)
                {
                    body.AppendLine("Troops:");
                    foreach (var troop in region.Data.Troops)
                    {
                        // Troop names are looked up together with the stack size from the troop's
                        // stats.
                        body.AppendLine($"\t{troop.Value.Id}: {_facade.Troops.GetName(troop.Value.Id, troop.Value.Stats.Size)}{troop.Value.Position}");
                    }
                }

                if (region.Data.Entities.Count > 0)
                {
                    body.AppendLine("Entities:");
                    foreach (var entity in region.Data.Entities)
                    {
                        body.AppendLine($"\t{entity.Value.Entity.Id}: {_localizationHandler.GetText(entity.Value.Entity.NameKey)}{entity.Value.Entity.Position}");
                    }
                }

                // Kept so that tile moves inside the same region reuse this body.
                _bodyText = body.ToString();
            }
            
            _text.Text = header + _bodyText;
        }

        void HandleRegionPredelete(OnRegionPreDeletePayload payload)
        {
            // Resetting to -1 makes the next update rebuild the body for whatever region is under
            // the tile.
            if (payload.RegionId == CurrentRegionId) CurrentRegionId = -1;
        }
    }
}
