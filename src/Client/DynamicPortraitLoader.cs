/*
 * Loads a portrait from one of four sources chosen at construction: a commander, a troop, an
 * adventure map entity blueprint with a level, or a ready sprite. Each constructor stores only the
 * fields for its own source and sets Type, and the matching Load method reads those fields.
 * LoadCommander, LoadTroop and LoadSprite throw InvalidOperationException when called on a loader
 * of another Type.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Client.View.Animation;
using UnityEngine;

namespace SongsOfConquest.Client
{
    public class DynamicPortraitLoader : IDynamicPortraitLoader, IDisposable
    {
        private IWielderLookup _wielderLookup;
        private CommanderReference _wielderReference;

        private ITroopLookup _troopLookup;
        private TroopReference _troopReference;

        private Sprite _sprite;
        
        private IMapEntityManifest _mapEntityManifest;
        private ushort _mapEntityBlueprintReference;
        private int _mapEntityLevel;

        public DynamicPortraitLoader(IWielderLookup lookup, CommanderReference reference)
        {
            _wielderLookup = lookup;
            _wielderReference = reference;

            Type = DynamicPortraitLoaderType.Commander;
        }

        public DynamicPortraitLoader(ITroopLookup lookup, TroopReference reference)
        {
            _troopLookup = lookup;
            _troopReference = reference;

            Type = DynamicPortraitLoaderType.Troop;
        }

        /// <summary>
        /// Level defaults to 1 and is passed unchanged to the blueprint's portrait and pivot
        /// lookups.
        /// </summary>
        public DynamicPortraitLoader(IMapEntityManifest mapEntityManifest, ushort MapEntityBlueprintId, int level = 1)
        {
            _mapEntityManifest = mapEntityManifest;
            _mapEntityBlueprintReference = MapEntityBlueprintId;
            _mapEntityLevel = level;
            
            Type = DynamicPortraitLoaderType.AdventureMapEntity;
        }

        public DynamicPortraitLoader(Sprite sprite)
        {
            _sprite = sprite;

            Type = DynamicPortraitLoaderType.Sprite;
        }

        /// <summary>
        /// Set by whichever constructor ran, so callers can check it before choosing a Load method.
        /// </summary>
        public DynamicPortraitLoaderType Type { get; }

        public Async<Sprite> LoadCommander()
        {
            if (Type != DynamicPortraitLoaderType.Commander)
            {
                throw new InvalidOperationException($"This dynamic portrait loader is not for a commander but a {Type}");
            }

            // Resolves the commander through the lookup on each call and asks for its Default
            // portrait.
            return _wielderLookup.Get(_wielderReference).LoadPortrait(CommanderPortraitType.Default);
        }

        public Async<UISpriteAnimator> LoadTroop(Transform parent, bool usePointOfInterestPivot = false, TroopReplacementMaterialType type = TroopReplacementMaterialType.Default)
        {
            if (Type != DynamicPortraitLoaderType.Troop)
            {
                throw new InvalidOperationException($"This dynamic portrait loader is not for a troop but a {Type}");
            }

            // Hands the stored troop reference, the parent, the pivot flag and the material type
            // to the troop lookup.
            return _troopLookup.InstantiateUISprite(_troopReference, parent, usePointOfInterestPivot, type);
        }

        public Async<MapEntityPortrait> LoadMapEntity()
        {
            // The blueprint is read synchronously, so the result is wrapped in an already
            // completed Async. Sprite, pivot and scale all come from the same blueprint, and the
            // first two use the stored level.
            IMapEntityBlueprint mapEntityBlueprint = _mapEntityManifest.GetBlueprint(_mapEntityBlueprintReference);
            
            return Async<MapEntityPortrait>.MakePrecompleted(new MapEntityPortrait
            {
                sprite = mapEntityBlueprint.GetPortrait(_mapEntityLevel),
                pivot = mapEntityBlueprint.GetPortraitPivot(_mapEntityLevel),
                scale = mapEntityBlueprint.LargePortraitScale
            });
        }

        public Async<Sprite> LoadSprite()
        {
            if (Type != DynamicPortraitLoaderType.Sprite)
            {
                throw new InvalidOperationException($"This dynamic portrait loader is not for a sprite but a {Type}");
            }

            // The stored sprite is returned in an already completed Async, so no loading happens.
            return Async<Sprite>.MakePrecompleted(_sprite);
        }

        /// <summary>
        /// Only the two lookup references are dropped. The stored references, sprite and manifest
        /// stay as they were.
        /// </summary>
        public void Dispose()
        {
            _wielderLookup = null;
            _troopLookup = null;
        }
    }
}
