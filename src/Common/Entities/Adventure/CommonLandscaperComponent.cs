/*
 * Turns one map entity's editor-set landscaping settings into cartography value updates. Each call
 * to GetValueUpdates takes a circle of grid points around the entity. It can drop occupied cells
 * and randomly thin the rest by a density setting. It then emits one update per point for each
 * enabled and valid layer. In Growing mode every call also changes StartRadius, so later calls
 * cover a wider circle. GetValueUpdates writes the faction entry's TeamFactionIndex before that
 * entry's value and validity are read, and the Team and Nemesis entry kinds depend on that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Pathfinding;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Faction;
using UnityEngine;
using Zenject;
using int2 = Unity.Mathematics.int2;
using Object = System.Object;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Faction layer entry: Type chooses whether the written byte comes from a fixed faction
    /// reference, from the configured team's faction, or from that faction's nemesis.
    /// </summary>
    [System.Serializable]
    public class LandscaperComponentFactionEntry : ILandscaperComponentOverridableDataEntry
    {
        public enum FactionEntryType
        {
            Specific,
            Team,
            Nemesis
        }

        public byte value
        {
            get
            {
                switch (Type)
                {
                    case FactionEntryType.Specific:
                        // AddValues reads value only after isValid has passed, so FactionIndex is
                        // at least 1 here; FactionIndex 3 gives byte 2.
                        return (byte)(Reference.FactionIndex - 1);
                    case FactionEntryType.Team:
                        return (byte)(TeamFactionIndex - 1);
                    case FactionEntryType.Nemesis:
                        // Looks up the nemesis of the team's faction through FactionNemesis and
                        // shifts it down by one, like the other cases.
                        return (byte)(FactionNemesis.GetNemesisOf(TeamFactionIndex) - 1);
                    default:
                        throw new NotImplementedException($"Missing implementation for {Type}");
                }
            }
        }

        public CartographyValueUpdateMode mode => Mode;

        /// <summary>
        /// Builds a new byte array on every read, one entry per referenced standalone decoration,
        /// taken from its value.
        /// </summary>
        public byte[] data => Data.Select(x => x.value).ToArray();

        /// <summary>
        /// Team and Nemesis entries count as valid only once GetValueUpdates has copied a faction
        /// index above zero from an existing team state.
        /// </summary>
        public bool isValid
        {
            get
            {
                switch (Type)
                {
                    case FactionEntryType.Specific:
                        return Reference.FactionIndex > 0;
                    case FactionEntryType.Team:
                    case FactionEntryType.Nemesis:
                        return TeamFactionIndex > 0;
                    default:
                        throw new NotImplementedException($"Missing implementation for {Type}");
                }
            }
        }

        /// <summary>
        /// Selects the starting team whose state GetValueUpdates uses to fill TeamFactionIndex; the
        /// default is Player1.
        /// </summary>
        [LevelEditorShowIf("Enabled", true)]
        [LevelEditorHideIf("Type", LandscaperComponentFactionEntry.FactionEntryType.Specific)]
        public StartingTeamInfo Team = new StartingTeamInfo
        {
            Team = StartingTeamType.Player1
        };

        public bool Enabled;

        [LevelEditorHideIf("Enabled", false)] public FactionEntryType Type;

        [FactionReference(ShowNeutral = false)]
        [LevelEditorHideIf("Enabled", false)]
        [LevelEditorShowIf("Type", FactionEntryType.Specific)]
        public FactionReference Reference;

        [LevelEditorHideIf("Enabled", false)]
        [LevelEditorShowIf("Mode", CartographyValueUpdateMode.Mode)]
        public List<CartographyStandaloneDecorationReference> Data =
            new List<CartographyStandaloneDecorationReference>();

        [LevelEditorHideIf("Enabled", false)]
        public CartographyValueUpdateMode Mode;

        /// <summary>
        /// Hidden from the editor because it is filled at runtime from the team state, not
        /// authored.
        /// </summary>
        [LevelEditorHide]
        public int TeamFactionIndex;
    }

    /// <summary>
    /// Per-instance landscaper settings edited in the level editor; GetValueUpdates reads them and
    /// can also change StartRadius and the faction entry's TeamFactionIndex.
    /// </summary>
    [System.Serializable]
    public class LandscaperComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor]
        public LandscaperComponentMode Mode;
        
        [LevelEditor]
        public string Name = "Unnamed";

        [LevelEditor]
        public bool AutoApply;

        [LevelEditor]
        public bool IgnoreIfOccupied;

        /// <summary>
        /// In Growing mode this is the cap that StartRadius grows toward; in other modes it is the
        /// fixed circle radius.
        /// </summary>
        [LevelEditor]
        public float Radius = 3f;
        
        /// <summary>
        /// Changed by every GetValueUpdates call in Growing mode, so it holds the radius to be used
        /// on the next call.
        /// </summary>
        [LevelEditor]
        [LevelEditorShowIf("Mode", LandscaperComponentMode.Growing)]
        public float StartRadius = 1f;

        [LevelEditor]
        [LevelEditorShowIf("Mode", LandscaperComponentMode.Growing)]
        public float RadiusIncrement = 1f;

        [LevelEditor] public LandscaperDrawMode DrawMode;

        [LevelEditor] public LandscaperComponentFactionEntry Faction = new LandscaperComponentFactionEntry();

        [LevelEditor] public LandscaperComponentDecorationEntry Decorations = new LandscaperComponentDecorationEntry();
        
        [LevelEditor]
        public LandscaperComponentStandaloneDecorationEntry StandaloneDecorations = new LandscaperComponentStandaloneDecorationEntry();

        [LevelEditor] public LandscaperComponentEffectEntry Effects = new LandscaperComponentEffectEntry();

        [LevelEditor] public LandscaperComponentRoadEntry Roads = new LandscaperComponentRoadEntry();

        [LevelEditor] public ApplyStampEffect Effect;
        
    }

    /// <summary>
    /// Shared base for the client and server landscaper components; holds the stamp request builder
    /// and the update generation.
    /// </summary>
    public abstract class CommonLandscaperComponent
        : AbstractMapEntityComponent<LandscaperComponentOverridableData, EmptyMapEntityComponentStaticData,
                ILandscaperComponentComponent>,
            ILandscaperComponentComponent
    {
        public string Identifier => OverridableData.Name;

        [Inject]
        private ICartographyConverter _converter;

        [Inject]
        protected ICommandProcessor _commandProcessor;
        
        
        [Inject]
        private ICommonAdventureFacade _commonAdventureFacade;
        
        [Inject]
        private ICartographyManifest _cartographyManifest;

        /// <summary>
        /// Wraps this entity's id and configured stamp effect into an adventure-context apply-stamp
        /// request; the server passes -1 as teamId when it auto-applies.
        /// </summary>
        public ICommandRequest GetStampRequest(int teamId)
        {
            return new ApplyStampCommand.Request
            {
                TeamId = teamId,
                MapEntityId = Entity.Id,
                Context = ContextIdentifier.Adventure,
                Effect = OverridableData.Effect
            };
        }

        /// <summary>
        /// Returns the fraction of circle points to keep. Modes that are not density modes return
        /// 1, although GetValueUpdates calls this only for density modes.
        /// </summary>
        private static float GetDensityMultiplier(LandscaperDrawMode mode)
        {
            switch (mode)
            {
                case LandscaperDrawMode.Density_VeryHigh:
                    return 0.8f;
                case LandscaperDrawMode.Density_High:
                    return 0.6f;
                case LandscaperDrawMode.Density_Moderate:
                    return 0.4f;
                case LandscaperDrawMode.Density_Low:
                    return 0.2f;
                case LandscaperDrawMode.Density_VeryLow:
                    return 0.07f;
            }

            return 1f;
        }

        public CartographyValueUpdate[] GetValueUpdates()
        {
            var radius = OverridableData.Radius;
            // Example with StartRadius 1, RadiusIncrement 1 and Radius 3: successive calls draw
            // radii 1, 2, 3, 3 and so on.
            if (OverridableData.Mode == LandscaperComponentMode.Growing)
            {
                radius = OverridableData.StartRadius;
                // The increment is applied after the radius has been captured, so this call still
                // uses the value from before the increment; the clamp below holds later calls at
                // Radius.
                OverridableData.StartRadius += OverridableData.RadiusIncrement;
                if (OverridableData.StartRadius > OverridableData.Radius)
                {
                    OverridableData.StartRadius = OverridableData.Radius;
                }
            }
            
            int2[] pointsToDraw = _converter.PointsInCircle(Entity.Position.ToInt2(), radius);
            if (OverridableData.IgnoreIfOccupied)
            {
                // Keeps only the cells the level does not report as occupied.
                pointsToDraw = pointsToDraw.Where(x => !_commonAdventureFacade.Level.IsOccupied(-1, x)).ToArray();
            }
            
            switch (OverridableData.DrawMode)
            {
                case LandscaperDrawMode.Density_VeryHigh:
                case LandscaperDrawMode.Density_High:
                case LandscaperDrawMode.Density_Moderate:
                case LandscaperDrawMode.Density_Low:
                case LandscaperDrawMode.Density_VeryLow:
                    var densityMultiplier = GetDensityMultiplier(OverridableData.DrawMode);
                    // Example: 30 points at Density_Low (0.2) keep 6. 3 points at Density_VeryLow
                    // (0.07) give 0.21, which truncates to 0 and is raised to 1 so at least one
                    // point is drawn when any exist.
                    var drawCount = (int)(pointsToDraw.Length * densityMultiplier);
                    if (drawCount == 0)
                    {
                        drawCount = 1;
                    }

                    // Ordering by a fresh random key shuffles the points, so a different subset is
                    // kept on each call.
                    pointsToDraw = pointsToDraw.OrderBy(x => UnityEngine.Random.value).Take(drawCount).ToArray();
                    break;
            }

            var valueUpdateList = new List<CartographyValueUpdate>();
            // Captures the final, possibly thinned, pointsToDraw array; an invalid entry
            // contributes no updates at all.
            void AddValues(CartographyValueType type, ILandscaperComponentOverridableDataEntry entry)
            {
                if (!entry.isValid)
                {
                    return;
                }
                
                // Every update takes the entry's mode, value and data, plus a blocking flag from
                // the manifest for that layer type and value; value and data are read again for
                // each point.
                valueUpdateList.AddRange(pointsToDraw.Select(point => new CartographyValueUpdate()
                {
                    type = type,
                    mode = entry.mode,
                    position = point,
                    value = entry.value,
                    isBlocking = _cartographyManifest.GetIsBlocking(type, entry.value),
                    modeData = entry.data
                }));
            }

            // Subtracts one from the team enum's numeric value to get the index passed to
            // Teams.Get.
            var teamIndex = (int)OverridableData.Faction.Team.Team - 1;
            var teamState = _commonAdventureFacade.Teams.Get(teamIndex);
            // With no team state, TeamFactionIndex keeps its previous value, which starts at 0 and
            // leaves Team and Nemesis entries invalid.
            if (teamState != null)
            {
                OverridableData.Faction.TeamFactionIndex = teamState.FactionIndex;
            }

            // Layers are added in a fixed order (faction, decoration, standalone decoration,
            // particle node, road), so the returned array groups updates by layer in that order.
            if (OverridableData.Faction.Enabled)
            {
                AddValues(CartographyValueType.Faction, OverridableData.Faction);
            }

            if (OverridableData.Decorations.Enabled)
            {
                AddValues(CartographyValueType.Decoration, OverridableData.Decorations);
            }

            if (OverridableData.StandaloneDecorations.Enabled)
            {
                AddValues(CartographyValueType.StandaloneDecoration, OverridableData.StandaloneDecorations);
            }
            
            if (OverridableData.Effects.Enabled)
            {
                AddValues(CartographyValueType.ParticleNode, OverridableData.Effects);
            }
            
            if (OverridableData.Roads.Enabled)
            {
                AddValues(CartographyValueType.Road, OverridableData.Roads);
            }

            return valueUpdateList.ToArray();
        }
    }

    public class ClientLandscaperComponent : CommonLandscaperComponent, IClientMapEntityComponent
    {
    }

    public class ServerLandscaperComponent : CommonLandscaperComponent, IServerMapEntityComponent
    {
        /// <summary>
        /// With AutoApply set, sends the stamp request with team -1 before running the base
        /// initialization.
        /// </summary>
        public override void Initialize()
        {
            if (OverridableData.AutoApply)
            {
                _commandProcessor.SendRequest(GetStampRequest(-1));
            }

            base.Initialize();
        }

        /// <summary>
        /// The landscaper does nothing on interaction or trigger results.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
