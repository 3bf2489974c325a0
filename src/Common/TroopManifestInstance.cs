/*
 * Answers troop queries by forwarding to IFactionLookup: unit definitions, troop values for
 * ordering by cost, and the visual definitions it uses to spawn prefabs and UI sprites. Spawning
 * is synchronous. Each result is wrapped in an already-completed Async, so callers use the
 * asynchronous interface unchanged. The three material arrays arrive from the TroopManifest
 * installer by id, and one of them is picked per request when a UI sprite is created.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
    public class TroopManifestInstance : ITroopManifest, ITroopLookup
    {
        private readonly IFactionLookup _factionLookup;
        private readonly UISpriteAnimator.ReplacementMaterial[] _defaultReplacementMaterials;
        private readonly UISpriteAnimator.ReplacementMaterial[] _silhouetteReplacementMaterials;
        private readonly UISpriteAnimator.ReplacementMaterial[] _disabledReplacementMaterials;
        
        public TroopManifestInstance(
            IFactionLookup factionLookup, 
            [Inject(Id = TroopReplacementMaterialType.Default)] UISpriteAnimator.ReplacementMaterial[] defaultReplacementMaterials,
            [Inject(Id = TroopReplacementMaterialType.Silhouette)] UISpriteAnimator.ReplacementMaterial[] silhouetteReplacementMaterials,
            [Inject(Id = TroopReplacementMaterialType.Disabled)]UISpriteAnimator.ReplacementMaterial[] disabledReplacementMaterials)

        {
            _factionLookup = factionLookup;
            _defaultReplacementMaterials = defaultReplacementMaterials;
            _silhouetteReplacementMaterials = silhouetteReplacementMaterials;
            _disabledReplacementMaterials = disabledReplacementMaterials;
        }
        
        /// <summary>
        /// Maps a type to its injected array; a type with no case throws NotImplementedException.
        /// </summary>
        private UISpriteAnimator.ReplacementMaterial[] GetReplacementMaterials(TroopReplacementMaterialType type)
        {
            return type switch
            {
                TroopReplacementMaterialType.Default => _defaultReplacementMaterials,
                TroopReplacementMaterialType.Silhouette => _silhouetteReplacementMaterials,
                TroopReplacementMaterialType.Disabled => _disabledReplacementMaterials,
                _ => throw new NotImplementedException($"Missing implementation for {type}")
            };
        }
                
        public void ClearModTroops()
        {
            throw new System.NotImplementedException();
        }

        public void AddModTroop(IUnitDefinition troop)
        {
            throw new System.NotImplementedException();
        }

        public IUnitDefinition GetDefinition(TroopReference reference)
        {
            return _factionLookup.GetUnit(reference);
        }

        public Async<GameObject> InstantiatePrefab(TroopReference reference, Transform parent)
        {
            var def = _factionLookup.GetUnitVisualDefinition(reference);
            // When a parent is given, Vector3.zero is a world-space position, so the instance sits
            // at the world origin with no rotation wherever the parent is.
            var instance = UnityEngine.Object.Instantiate(def.Prefab, Vector3.zero, Quaternion.identity, parent);
            
            return Async<GameObject>.MakePrecompleted(instance);
        }
        
        public Async<GameObject> InstantiateHostilePrefab(TroopReference reference, Transform parent)
        {
            var def = _factionLookup.GetUnitVisualDefinition(reference);
            // Uses the visual definition's AdventurePrefab instead of Prefab, which is the only
            // difference from InstantiatePrefab.
            var instance = UnityEngine.Object.Instantiate(def.AdventurePrefab, Vector3.zero, Quaternion.identity, parent);
            
            return Async<GameObject>.MakePrecompleted(instance);
        }

        public Async<UISpriteAnimator> InstantiateUISprite(TroopReference reference, Transform parent, bool usePointOfInterestPivot = false, TroopReplacementMaterialType type = TroopReplacementMaterialType.Default)
        {
            var visualDefinition = _factionLookup.GetUnitVisualDefinition(reference);
            // The animation is read from the ISpriteAnimator on the Prefab asset without
            // instantiating it; only a UI sprite animator is created.
            var animation = visualDefinition.Prefab.GetComponent<ISpriteAnimator>().Animation;
            // The portrait pixel offset applies only when usePointOfInterestPivot is true;
            // otherwise the sprite gets no offset.
            var offset = usePointOfInterestPivot ? visualDefinition.PortraitPixelOffset : Vector2Int.zero;
            var animator = UISpriteAnimator.Instantiate(animation, GetReplacementMaterials(type) ,parent, offset);
            return Async<UISpriteAnimator>.MakePrecompleted(animator);
        }

        public int CompareByCost(ITroopState troop1, ITroopState troop2)
        {
            // Orders by troop value, lowest first: the result is negative when troop1 is worth
            // less and zero when both are equal, so the method fits List.Sort as a Comparison.
            return _factionLookup.GetTroopValue(troop1.Reference).CompareTo(_factionLookup.GetTroopValue(troop2.Reference));
        }
    }
}
