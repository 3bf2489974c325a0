/*
 * Turns an entity's stamp data into cartography value updates that repaint the tiles around it.
 * GetValueUpdates chooses the stamp entry for the current level and wall level and the owning
 * team, then can drop updates on occupied tiles. CreateStamps walks each value layer in a fixed
 * order, with AddSpecificStamps choosing sprites and faction values per layer, and then adds
 * faction theme tiles. Initialize caches the sibling claimable, level and walls components that
 * GetValueUpdates reads, and any of them may be absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities
{
    public abstract class CommonStampComponent : AbstractMapEntityComponent<StampComponentOverridableData,
        StampComponentStaticData, IStampComponent>, IStampComponent
    {
        [Inject]
        protected ICommonAdventureFacade _adventureFacade;

        /// <summary>
        /// Used by ServerStampComponent to send the request built by GetStampRequest.
        /// </summary>
        [Inject]
        protected Fennelia.Networking.Commands.ICommandProcessor _commandProcessor;

        /// <summary>
        /// These may be null when the entity lacks the component; every use checks first.
        /// </summary>
        protected IClaimableComponent _claimableComponent;
        protected ILevelComponent _levelComponent;
        protected IWallsComponent _wallsComponent;

        public override void Initialize()
        {
            base.Initialize();
            _claimableComponent = Entity.GetComponent<IClaimableComponent>();
            _levelComponent = Entity.GetComponent<ILevelComponent>();
            _wallsComponent = Entity.GetComponent<IWallsComponent>();
        }

        /// <summary>
        /// Builds an adventure-context ApplyStampCommand for this entity with no extra effect; the
        /// team id passes through unchanged.
        /// </summary>
        public Fennelia.Networking.ICommandRequest GetStampRequest(int teamId)
        {
            return new ApplyStampCommand.Request
            {
                TeamId = teamId,
                MapEntityId = Entity.Id,
                Context = ContextIdentifier.Adventure,
                Effect = ApplyStampEffect.None,
            };
        }

        /// <summary>
        /// Level stamps come first, then wall stamps, and both use the same override flags from the
        /// overridable data.
        /// </summary>
        public CartographyValueUpdate[] GetValueUpdates()
        {
            var stamps = new List<CartographyValueUpdate>();

            var position = Entity.Position.ToInt2();

            // The team is neutral by default; a claimable component replaces it with the claimed
            // team, or with the original owner while the claimed id is negative.
            var teamId = _adventureFacade.Teams.GetNeutralTeam().Id;

            if (_claimableComponent != null)
            {
                teamId = _claimableComponent.ClaimedTeamId;
                if (teamId < 0)
                {
                    teamId = _claimableComponent.OriginalOwnerTeamId;
                }
            }

            var owningTeam = _adventureFacade.Teams.Get(teamId);

            if (StaticData.levels is { Length: > 0 })
            {
                // Levels are 1-based and clamped into the array: Level 5 with 3 entries gives
                // index 2, Level 0 gives index 0, and a missing level component gives index 0.
                var level = math.clamp(_levelComponent?.Level - 1 ?? 0, 0, StaticData.levels.Length - 1);
                var entry = StaticData.levels[level];

                stamps.AddRange(CreateStamps(Entity.BlueprintId, owningTeam, position, entry,
                    OverridableData.AllowOverridingTheme, OverridableData.AllowOverridingType,
                    OverridableData.AllowOverridingWater, OverridableData.AllowOverridingDecoration,
                    OverridableData.AllowOverridingStandAloneDecoration, OverridableData.AllowOverridingEffects,
                    OverridableData.AllowOverridingRoad));
            }

            if (StaticData.walls is { Length: > 0 })
            {
                // Wall levels use the same mapping, so a missing walls component selects the first
                // wall entry.
                var wallLevel = math.clamp(_wallsComponent?.Level - 1 ?? 0, 0, StaticData.walls.Length - 1);
                var entry = StaticData.walls[wallLevel];

                stamps.AddRange(CreateStamps(Entity.BlueprintId, owningTeam, position, entry,
                    OverridableData.AllowOverridingTheme, OverridableData.AllowOverridingType,
                    OverridableData.AllowOverridingWater, OverridableData.AllowOverridingDecoration,
                    OverridableData.AllowOverridingStandAloneDecoration, OverridableData.AllowOverridingEffects,
                    OverridableData.AllowOverridingRoad));
            }
            
            if (OverridableData.IgnoreOccupiedTiles)
            {
                // Removes updates whose tile the level reports as occupied, after both level and
                // wall stamps are built.
                stamps = stamps.Where(x => !_adventureFacade.Level.IsOccupied(-1, x.position)).ToList();
            }

            return stamps.ToArray();
        }

        /// <summary>
        /// Builds theme updates from every override sprite with the default value; when two sprites
        /// cover one tile, the first sprite's update is kept. A null or empty sprite list gives no
        /// updates.
        /// </summary>
        public static IEnumerable<CartographyValueUpdate> GetStampTiles(int2 position, StampEntry entry)
        {
            if (entry.themeOverrideSprites == null || entry.themeOverrideSprites.Length == 0)
            {
                return Enumerable.Empty<CartographyValueUpdate>();
            }

            var themeStamps = new List<CartographyValueUpdate>();

            foreach (var sprite in entry.themeOverrideSprites)
            {
                var themeStampUpdates = CartographyStamps.Create(sprite, CartographyValueType.Theme,
                    position, default, false);

                foreach (var themeStamp in themeStampUpdates)
                {
                    if (!themeStamps.Any(x => math.all(x.position == themeStamp.position)))
                    {
                        themeStamps.Add(themeStamp);
                    }
                }
            }

            return themeStamps;
        }

        /// <summary>
        /// Each layer is added only when its list is non-null and its flag is true, in the order
        /// theme, type, water, decoration, standalone decoration, effect, road. Only the theme
        /// layer gets the owning team, so only theme entries can take faction values.
        /// </summary>
        public static IEnumerable<CartographyValueUpdate> CreateStamps(ushort blueprintId, ITeamState owningTeam,
            int2 position, StampEntry entry, bool overrideTheme = true, bool overrideType = true,
            bool overrideWater = true, bool overrideDecoration = true, bool overrideStandAloneDecoration = true,
            bool overrideEffects = true, bool overrideRoad = true)
        {
            var stamps = new List<CartographyValueUpdate>();

            if (entry.themes != null && overrideTheme)
            {
                AddSpecificStamps(stamps, entry.themes, CartographyValueType.Theme, "theme", blueprintId,
                    position, owningTeam);
            }

            if (entry.types != null && overrideType)
            {
                AddSpecificStamps(stamps, entry.types, CartographyValueType.Type, "type", blueprintId,
                    position, null);
            }

            if (entry.water != null && overrideWater)
            {
                AddSpecificStamps(stamps, entry.water, CartographyValueType.Water, "water", blueprintId,
                    position, null);
            }

            if (entry.decorations != null && overrideDecoration)
            {
                AddSpecificStamps(stamps, entry.decorations, CartographyValueType.Decoration, "decoration",
                    blueprintId, position, null);
            }

            if (entry.standAloneDecorations != null && overrideStandAloneDecoration)
            {
                AddSpecificStamps(stamps, entry.standAloneDecorations, CartographyValueType.StandAloneDecoration,
                    "standalone decoration", blueprintId, position, null);
            }

            if (entry.effects != null && overrideEffects)
            {
                AddSpecificStamps(stamps, entry.effects, CartographyValueType.Effect, "effect", blueprintId,
                    position, null);
            }

            if (entry.roads != null && overrideRoad)
            {
                AddSpecificStamps(stamps, entry.roads, CartographyValueType.Road, "road", blueprintId,
                    position, null);
            }

            // For a non-neutral owner, every tile stamped so far, on any layer, also gets a theme
            // update carrying the faction value and the same blocking flag.
            if (overrideTheme && owningTeam != null && !owningTeam.GetIsNeutral())
            {
                var factionThemeStamps = new List<CartographyValueUpdate>();
                // FactionIndex is treated as 1-based: index 3 gives theme value 2.
                var factionValue = (byte)(owningTeam.FactionIndex - 1);

                foreach (var stamp in stamps)
                {
                    factionThemeStamps.Add(new CartographyValueUpdate
                    {
                        position = stamp.position,
                        type = CartographyValueType.Theme,
                        value = factionValue,
                        isBlocking = stamp.isBlocking,
                    });
                }

                // A randomly chosen override sprite adds faction theme tiles only where no earlier
                // stamp already sits; the faction list itself is appended after them.
                if (entry.themeOverrideSprites.GetRandom(out var themeSprite, -1))
                {
                    if (themeSprite == null)
                    {
                        throw new NullReferenceException(
                            $"Found null theme sprite ({(AdventureMapEntities)blueprintId})");
                    }

                    var themeStampUpdates = CartographyStamps.Create(themeSprite, CartographyValueType.Theme,
                        position, factionValue, false);

                    foreach (var themeStamp in themeStampUpdates)
                    {
                        // Compares against factionThemeStamps, which mirror the earlier stamps'
                        // positions; duplicates within the sprite's own tiles are not filtered.
                        if (!factionThemeStamps.Any(x => math.all(x.position == themeStamp.position)))
                        {
                            stamps.Add(themeStamp);
                        }
                    }
                }

                stamps.AddRange(factionThemeStamps);
            }

            return stamps;
        }

        /// <summary>
        /// For each entry, one sprite is picked at random; an entry that yields none is skipped,
        /// and a null sprite throws with the blueprint name. Faction-mode entries of a non-neutral
        /// owner get every value replaced by the faction value, keeping the array length.
        /// </summary>
        static void AddSpecificStamps(List<CartographyValueUpdate> stamps, IEnumerable<StampSpecificEntry> entries,
            CartographyValueType type, string label, ushort blueprintId, int2 position, ITeamState owningTeam)
        {
            foreach (var specificEntry in entries)
            {
                if (!specificEntry.sprites.GetRandom(out var sprite, -1))
                {
                    continue;
                }

                if (sprite == null)
                {
                    throw new NullReferenceException(
                        $"Found null {label} sprite ({(AdventureMapEntities)blueprintId})");
                }

                var values = specificEntry.values;

                if (owningTeam != null && !owningTeam.GetIsNeutral()
                    && specificEntry.mode == CartographyValueUpdateMode.Faction)
                {
                    var factionValue = (byte)(owningTeam.FactionIndex - 1);
                    values = new byte[values.Length];
                    for (var i = 0; i < values.Length; i++)
                    {
                        // This writes into a new array, so the entry's own values stay unchanged
                        // for later calls.
                        values[i] = factionValue;
                    }
                }

                // Blocking, mode and mode data pass through to the cartography stamp unchanged.
                stamps.AddRange(CartographyStamps.Create(sprite, type, position, values, specificEntry.blocking,
                    specificEntry.mode, specificEntry.modeData));
            }
        }
    }
}
