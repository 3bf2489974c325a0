/*
 * Defines two serializable blackboard entries and extension helpers that look up, add, remove and
 * update entries on the AI blackboard. SelectedRegionBlackboardObject records a commander's chosen
 * region, the reason and a high-value position, plus an optional transit point and the entity
 * there. WantDoorOpenedBlackboardObject records that a team wants a gate opened. The Try-get
 * helpers scan every entry of one type for a team or commander, keeping the first match and
 * logging an error if a second is found. Each helper is a linear scan over GetObjects.
 */
using System.Linq;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [System.Serializable]
    public class SelectedRegionBlackboardObject : IBlackboardObject
    {
        /// <summary>
        /// The serialized private fields are what Unity saves; the properties below expose them,
        /// and only RegionId and IsDirty can be set from outside.
        /// </summary>
        [SerializeField] private bool _isDirty;
        
        [SerializeField] private int _commanderId;
        [SerializeField] private int _regionId;
        [SerializeField] private SelectReason _reason;

        [SerializeField] private Vector2Int _highValuePosition;
        [SerializeField] private Vector2Int _transitPosition = NoTransit;
        [SerializeField] private int _transitEntityId;

        public int CommanderId => _commanderId;
        public int RegionId { get => _regionId; set => _regionId = value; }
        public SelectReason Reason => _reason;
        public Vector2Int HighValuePosition => _highValuePosition;
        public Vector2Int TransitPosition => _transitPosition;
        
        public int TransitEntityId => _transitEntityId;
        
        /// <summary>
        /// Sentinel for no transit; IsInTransit compares against it, so a real transit at (-1, -1)
        /// would read as no transit.
        /// </summary>
        public static readonly Vector2Int NoTransit = new Vector2Int(-1, -1);
        public bool IsInTransit => _transitPosition != NoTransit;
        
        public bool IsDirty { get => _isDirty; set => _isDirty = value; }

        /// <summary>
        /// Chains to the id-based constructor; a null transit entity becomes id -1 and a null
        /// transit position becomes NoTransit, so IsInTransit is false.
        /// </summary>
        public SelectedRegionBlackboardObject(ICommanderState commander, SelectReason reason, IRegion<AdventureRegionData> region, Vector2Int highValuePosition, Vector2Int? transitPosition = null, IMapEntity transitEntity = null)
            : this(commander.Id, reason, region.Id, highValuePosition, transitPosition, transitEntity?.Id ?? -1)
        {
        }

        public SelectedRegionBlackboardObject(int commanderId, SelectReason reason, int regionId, Vector2Int highValuePosition,Vector2Int? transitPosition = null, int transitEntity = -1)
        {
            _commanderId = commanderId;
            _regionId = regionId;
            _reason = reason;
            _highValuePosition = highValuePosition;
            _transitPosition = (transitPosition ?? NoTransit);
            _transitEntityId = transitEntity;
        }

        /// <summary>
        /// Reconfigure changes everything except the commander id and leaves IsDirty as it was.
        /// </summary>
        public void Reconfigure(SelectReason reason, IRegion<AdventureRegionData> region, Vector2Int highValuePosition, Vector2Int? transitPosition, IMapEntity transitEntity)
        {
            _reason = reason;
            _regionId = region.Id;
            _highValuePosition = highValuePosition;
            _transitPosition = (transitPosition ?? NoTransit);
            _transitEntityId = transitEntity?.Id ?? -1;
        }

        /// <summary>
        /// Clears the transit position and the entity id together so IsInTransit turns false;
        /// region and high-value position stay.
        /// </summary>
        public void FlagTransitAsReached()
        {
            _transitPosition = NoTransit;
            _transitEntityId = -1;
        }
    }
    
    /// <summary>
    /// Public fields; TryAddWantDoorOpened finds duplicates by comparing these fields, not by
    /// reference.
    /// </summary>
    [System.Serializable]
    public class WantDoorOpenedBlackboardObject : IBlackboardObject
    {
        public int TeamId;
        public uint DoorHash;
        public DoorType DoorType;

        public WantDoorOpenedBlackboardObject(int teamId, uint doorHash, DoorType doorType)
        {
            TeamId = teamId;
            DoorHash = doorHash;
            DoorType = doorType;
        }
    }
    
    public static class BlackboardExtensions
    {
        /// <summary>
        /// Example: three entries for team 2 select the first, log an error on the second, stop
        /// scanning and return true with the first.
        /// </summary>
        public static bool TryGetEndGameData(this IBlackboard blackboard, int teamId, out EndGameBlackboardObject selected)
        {
            selected = null;
            
            foreach (var sr in blackboard.GetObjects<EndGameBlackboardObject>())
            {
                if (sr.TeamId != teamId)
                {
                    continue;
                }

                if (selected == null)
                {
                    selected = sr;
                }
                else
                {
                    UnityEngine.Debug.LogError($"Found more than one {nameof(EndGameBlackboardObject)} for team: {teamId}. This is undefined behavior and should be investigated.");
                    break;
                }
            }

            return selected != null;
        }
        
        /// <summary>
        /// Same first-match and error rule as TryGetEndGameData, keyed by commander id.
        /// </summary>
        public static bool TryGetSelectedRegionData(this IBlackboard blackboard, ICommanderState commander, out SelectedRegionBlackboardObject selected)
        {
            selected = null;
            
            foreach (var sr in blackboard.GetObjects<SelectedRegionBlackboardObject>())
            {
                if (sr.CommanderId != commander.Id)
                {
                    continue;
                }

                if (selected == null)
                {
                    selected = sr;
                }
                else
                {
                    UnityEngine.Debug.LogError($"Found more than one {nameof(SelectedRegionBlackboardObject)} for wielder: {commander.Id}. This is undefined behavior and should be investigated.");
                    break;
                }
            }

            return selected != null;
        }
        
        public static bool TryGetRecruitmentData(this IBlackboard blackboard, ICommanderState commander, out CommanderRecruitArmyBlackboardObject recruit)
        {
            recruit = null;
            
            // Same first-match rule, for recruitment entries keyed by commander id.
            foreach (var sr in blackboard.GetObjects<CommanderRecruitArmyBlackboardObject>())
            {
                if (sr.CommanderId != commander.Id)
                {
                    continue;
                }

                if (recruit == null)
                {
                    recruit = sr;
                }
                else
                {
                    UnityEngine.Debug.LogError($"Found more than one {nameof(CommanderRecruitArmyBlackboardObject)} for wielder: {commander.Id}. This is undefined behavior and should be investigated.");
                    break;
                }
            }

            return recruit != null;
        }
        
        public static bool TryGetMuleTarget(this IBlackboard blackboard, ICommanderState commander, out MuleBlackboardObject mule)
        {
            mule = null;
            
            // Matches on MuleCommanderId, the same field HandleCommanderRemoved uses to prune
            // entries.
            foreach (var muleTarget in blackboard.GetObjects<MuleBlackboardObject>())
            {
                if (muleTarget.MuleCommanderId != commander.Id)
                {
                    continue;
                }

                if (mule == null)
                {
                    mule = muleTarget;
                }
                else
                {
                    UnityEngine.Debug.LogError($"Found more than one {nameof(MuleBlackboardObject)} for wielder: {commander.Id}. This is undefined behavior and should be investigated.");
                    break;
                }
            }

            return mule != null;
        }

        public static bool TryAddWantDoorOpened(this IBlackboard blackboard, ICommanderState commander, Door door)
        {
            // Invalid doors and any non-gate door are rejected before the scan.
            if (door.Equals(Door.Invalid) || door.DoorType != DoorType.Gate)
            {
                return false;
            }
            
            foreach (var doorBlackboardObject in blackboard.GetObjects<WantDoorOpenedBlackboardObject>())
            {
                // Wishes are per team, so two commanders of one team heading for the same gate
                // share one entry and the second call returns false.
                if (doorBlackboardObject.TeamId == commander.TeamId && doorBlackboardObject.DoorHash == door.Hash && doorBlackboardObject.DoorType == door.DoorType)
                {
                    return false;
                }
            }

            blackboard.AddObject(new WantDoorOpenedBlackboardObject(commander.TeamId, door.Hash, door.DoorType));
            return true;
        }

        public static bool TryRemoveSelectedRegion(this IBlackboard blackboard, ICommanderState commander)
        {
            // The matches are copied to a list before removal, so Any() shows whether any were removed.
            var c = blackboard.GetObjects<SelectedRegionBlackboardObject>().Where(o => o.CommanderId == commander.Id).ToList();
            c.ForEach(blackboard.RemoveObject);
            return c.Any();
        }
        
        public static bool IsExhausted(this IBlackboard blackboard, ICommanderState commander)
        {
            // True if any exhaustion entry refers to this commander, compared by id.
            return blackboard.GetObjects<CommanderExhaustedBlackboardObject>().Any(bo => bo.Commander.Id == commander.Id);
        }

        public static void FlagTransitAsReached(this IBlackboard blackboard, ICommanderState commander)
        {
            // Updates every matching entry in place; nothing is added or removed, so the
            // blackboard raises no add or remove events.
            blackboard.GetObjects<SelectedRegionBlackboardObject>().Where(bo => bo.CommanderId == commander.Id).ForEach(bo => bo.FlagTransitAsReached());
        }
    }
}
