using System;
using Fennelia.Cartography;
using Fennelia.GameConfig;
using SongsOfConquest.Common.Map;
using Unity.Mathematics;

namespace SongsOfConquest.Adventure.Map {
    //There are two types of partitions:
    //1 - Maps where the entire content is stored in a single byte array (used by Random Maps)
    //2 - Maps where the content is spread over a several small byte arrays (used by Prefab Maps)
    
    //This cartography provider is used for maps of partition type 1, called Random Maps.
    public class RandomMapCartographyProvider : ICartographyProvider
    {
        /// <summary>
        /// All per-tile layers live in _map.Contents and are indexed with the same Width-based
        /// scheme, so each array needs at least Width * Height entries.
        /// </summary>
        readonly MapFormat _map;
        public Action OnReload { get; set; }
        public Action<int2[]> OnPositionChanged { get; set; }

        public RandomMapCartographyProvider(MapFormat map){
            this._map = map;
        }

        /// <summary>
        /// Width and Height are read from the metadata on every call, so IndexOf follows any change
        /// to the size.
        /// </summary>
        public int Width => _map.Metadata.Size.x;
        public int Height => _map.Metadata.Size.y;

        public byte GetElevation(int2 point) => _map.Contents.ElevationsArray[IndexOf(point)];
        public byte GetElevation(int index) => _map.Contents.ElevationsArray[index];
        public void SetElevation(int2 point, byte value) => _map.Contents.ElevationsArray[IndexOf(point)] = value;
        
        // Theme is the type of tiles  (tree, hill, hut, mountain) 
        public byte GetTheme(int2 point) => _map.Contents.ThemesArray[IndexOf(point)];
        public byte GetTheme(int index) => _map.Contents.ThemesArray[index];
        public void SetTheme(int2 point, byte value) => _map.Contents.ThemesArray[IndexOf(point)] = value;
        
        public byte GetType(int2 point) => _map.Contents.TypesArray[IndexOf(point)];
        public byte GetType(int index) => _map.Contents.TypesArray[index];
        public void SetType(int2 point, byte value) => _map.Contents.TypesArray[IndexOf(point)] = value;
        
        // CustomType is the type of the terrain(sand, deep sea, snow, desert forest)
        public byte GetCustomType(int2 point) => _map.Contents.CustomTypesArray[IndexOf(point)];
        public byte GetCustomType(int index) => _map.Contents.CustomTypesArray[index];
        public void SetCustomType(int2 point, byte value) => _map.Contents.CustomTypesArray[IndexOf(point)] = value;
        
        //Decoration (roofs, doors, windows, fence, spirits, obelisks) 
        public byte GetDecoration(int2 point) => _map.Contents.DecorationsArray[IndexOf(point)];
        public byte GetDecoration(int index) => _map.Contents.DecorationsArray[index];
        public void SetDecoration(int2 point, byte value) => _map.Contents.DecorationsArray[IndexOf(point)] = value;
        
        //Effect is the applied to the FX prefab of the terrain (houses have keystones)
        public byte GetEffect(int2 point) => _map.Contents.EffectsArray[IndexOf(point)];
        public byte GetEffect(int index) => _map.Contents.EffectsArray[index];
        public void SetEffect(int2 point, byte value) => _map.Contents.EffectsArray[IndexOf(point)] = value;
        
        //Water is used for water bodies (lake, river, and murky)
        public byte GetWater(int2 point) {
            // Index is row-major, x + Width * y; on a 4-wide map the point (1, 2) gives 1 + 4 * 2
            // = 9.
            var dataIndex = IndexOf(point);
            // A point whose index is at or past the last element returns 0 instead of throwing;
            // the int overload below has no such check.
            if (dataIndex >= _map.Contents.WaterArray.Length - 1) {
                return 0;
            }

            return _map.Contents.WaterArray[dataIndex];
        }
        public byte GetWater(int index) => _map.Contents.WaterArray[index];
        public void SetWater(int2 point, byte value) => _map.Contents.WaterArray[IndexOf(point)] = value;
        
        //Standalone decoration are VFX prefabs (fireflies, approaching fog, earth vents)  
        public byte GetStandaloneDecoration(int2 point) {
            var dataIndex = IndexOf(point);
            // Same bounds rule as GetWater: the last element and anything beyond it read as 0.
            if (dataIndex >= _map.Contents.StandaloneDecorationsArray.Length - 1) {
                return 0;
            }

            return _map.Contents.StandaloneDecorationsArray[dataIndex];
        }
        public byte GetStandaloneDecoration(int index) => _map.Contents.StandaloneDecorationsArray[index];
        public void SetStandaloneDecoration(int2 point, byte value) => _map.Contents.StandaloneDecorationsArray[IndexOf(point)] = value;
        
        //Variation is an index used when setting the terrain prefabs (trees, hills, etc)
        public byte GetVariation(int2 point) {
            var dataIndex = IndexOf(point);
            // Same bounds rule as GetWater: the last element and anything beyond it read as 0.
            if (dataIndex >= _map.Contents.VariationsArray.Length - 1) {
                return 0;
            }

            return _map.Contents.VariationsArray[dataIndex];
        }
        public byte GetVariation(int index) => _map.Contents.VariationsArray[index];
        public void SetVariation(int2 point, byte value) => _map.Contents.VariationsArray[IndexOf(point)] = value;

        public byte GetRoad(int2 point) => _map.Contents.RoadsArray[IndexOf(point)];
        public byte GetRoad(int index) => _map.Contents.RoadsArray[index];
        public void SetRoad(int2 point, byte value) => _map.Contents.RoadsArray[IndexOf(point)] = value;

        /// <summary>
        /// Routes through the index overload, so it has no bound check and throws on an index
        /// outside the array.
        /// </summary>
        public byte GetBridge(int2 point) => GetBridge(IndexOf(point));
        public byte GetBridge(int index) => _map.Contents.BridgesArray[index];
        public void SetBridge(int2 point, byte value) => _map.Contents.BridgesArray[IndexOf(point)] = value;
        
        /// <summary>
        /// This provider stores no per-tile tint, so every tile reads as zero and writes are
        /// dropped.
        /// </summary>
        public float3 GetTintColor(int2 point) => float3.zero;
        public float3 GetTintColor(int index) => float3.zero;
        public void SetTintColor(int2 point, float3 value) {}

        /// <summary>
        /// Colour indices are not stored here either; reads are always 0 and writes do nothing.
        /// </summary>
        public int GetColorIndex(int2 point) => 0;
        public int GetColorIndex(int index) => 0;
        public void SetColorIndex(int2 point, int value) {}

        /// <summary>
        /// Brushes are allowed on every tile of this map kind.
        /// </summary>
        public bool GetAllowBrushes(int index) => true;
        
        /// <summary>
        /// Always zero, so seeded values are not shifted for this map.
        /// </summary>
        public int2 GetSeedOffset() => int2.zero;


        /// <summary>
        /// Does not check x against Width, so an x outside the row silently lands on a neighbouring
        /// row; negative or oversized results throw in the unchecked accessors.
        /// </summary>
        int IndexOf(int2 point){
            return point.x + Width * point.y;
        }
    }
}
