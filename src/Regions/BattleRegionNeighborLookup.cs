/*
 * Returns a tile's neighbours from the cartography translator, one per translator neighbour index.
 * includeDiagonals has no effect here.
 */
using Fennelia.Cartography;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Regions {
  public class BattleRegionNeighborLookup : IRegionNeighborLookup {
    private ICartographyConverter _converter;


    public BattleRegionNeighborLookup(ICartographyConverter converter) {
      _converter = converter;
    }


    public Vector2Int[] GetNeighbors(Vector2Int position, bool includeDiagonals) {
      var results = new Vector2Int[_converter.Translator.neighborCount];
      for (var i = 0; i < results.Length; i++) {
        results[i] = _converter.Translator.GetNeighbor(position.ToInt2(), i).ToVector2Int();
      }

      return results;
    }
  }
}
