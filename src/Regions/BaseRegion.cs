/*
 * Pairs Min and Max grid corners with a list of regions whose data type T needs a parameterless
 * constructor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Regions {
  public class BaseRegion<T> where T : new() {
    public Vector2Int            Min     = new Vector2Int();
    public Vector2Int            Max     = new Vector2Int();
    public List<IRegion<T>> Regions = new List<IRegion<T>>();
  }
}
