/*
 * Grants an adventure map entity a set of bacterias chosen by its current level, but only while a
 * non-neutral team holds it in Claimed status. The blueprint copies its per-level list into static
 * data. The server component subscribes to level, claim-status and claimed-team events and routes
 * them into attach and detach routines that send add and remove bacteria commands. A registered
 * flag and the level used at attach time record what is applied, so detaching removes the
 * bacterias of the level that was attached rather than the current one, and attaching never adds a
 * second set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Bacterias;
using UnityEngine;
using Zenject;
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class BacteriasPerLevelComponent : AbstractMapEntityComponentBlueprint
    {
        [Serializable]
        public class LevelDefinition
        {
            public int Level;
            public List<SerializableBacteriaDef> Bacterias = new();
        }

        /// <summary>
        /// Each entry pairs a level number with the bacterias granted at that level. A level with
        /// no entry grants nothing, and a level listed twice makes GetDefinition throw because it
        /// uses SingleOrDefault.
        /// </summary>
        public List<LevelDefinition> Levels = new();

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new BacteriasPerLevelComponentOverridableData();
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            // ToArray gives static data its own array, but the LevelDefinition objects inside it
            // are shared with the blueprint list.
            return new BacteriasPerLevelComponentStaticData
            {
                Levels = Levels.ToArray()
            };
        }

        public override Type ServerComponentType => typeof(ServerBacteriasPerLevelComponent);
        public override Type ClientComponentType => typeof(ClientBacteriasPerLevelComponent);

        public override int Priority => 0;
    }

    [Serializable]
    public class BacteriasPerLevelComponentOverridableData : IMapEntityComponentOverridableData
    {
    }

    [Serializable]
    public class BacteriasPerLevelComponentStaticData : IMapEntityComponentStaticData
    {
        public BacteriasPerLevelComponent.LevelDefinition[] Levels;
    }

    public abstract class CommonBacteriasPerLevelComponent : AbstractAdventureMapEntityComponent<
            BacteriasPerLevelComponentOverridableData,
            BacteriasPerLevelComponentStaticData, IBacteriasPerLevelComponent>,
        IBacteriasPerLevelComponent
    {
        public override void Initialize()
        {
            var hasLevelComponent = Entity.HasComponent<ILevelComponent>();
            var hasClaimableComponent = Entity.HasComponent<IClaimableComponent>();
            // This check runs before base.Initialize, so the server subclass can fetch both
            // components afterwards without null checks; a missing one aborts initialization with
            // an exception.
            if (!hasLevelComponent || !hasClaimableComponent)
                throw new NotImplementedException("When using the BacteriasPerLevelComponent, " +
                                                  "all of ILevelComponent and IClaimableComponent must be present.");
            base.Initialize();
        }
    }

    public class ClientBacteriasPerLevelComponent : CommonBacteriasPerLevelComponent, IClientMapEntityComponent
    {
    }

    public class ServerBacteriasPerLevelComponent : CommonBacteriasPerLevelComponent, IServerMapEntityComponent
    {
        [Inject] private IServerCommandProcessor _commandProcessor;
        /// <summary>
        /// Holds the level whose definition supplied the bacterias now attached; it stays -1 until
        /// something registers.
        /// </summary>
        private int _registeredLevel = -1;
        /// <summary>
        /// True while this component treats its level's bacterias as attached. AttachBacterias
        /// returns early when it is set and DeattachBacterias returns early when it is clear.
        /// </summary>
        private bool _didRegister;

        public override void Initialize()
        {
            base.Initialize();

            var level = Entity.GetComponent<ILevelComponent>();
            var claimable = Entity.GetComponent<IClaimableComponent>();
            level.OnLevelSet += HandleLevelChanged;
            claimable.OnStatusSet += HandleClaimedStatusSet;
            claimable.OnClaimedTeamSet += HandleClaimedSet;

            // The subscriptions are made before this lookup, so a level without a definition still
            // reacts to later level or claim changes.
            var definition = GetDefinition(level.Level);
            if (definition == null)
                return;

            // True when every bacteria in the definition already has a match on the entity by type
            // and duration type. An empty definition counts as applied, since All on an empty list
            // is true.
            var appliedCorrectly = definition.Bacterias.All(bacDef =>
                Entity.Bacterias.FirstOrDefault(x =>
                    x.BacteriaType == bacDef.BacteriaType &&
                    x.Duration.Type == bacDef.DurationType) != null);

            // Applied but not claimed: marking the set as registered first lets the recalculation
            // below detach the existing bacterias, and because the status is not Claimed nothing
            // is reattached.
            if (appliedCorrectly && claimable.Status != MapEntityClaimState.Claimed)
            {
                _didRegister = true;
                _registeredLevel = level.Level;
                RecalculateBacterias(AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id));
            }
            else if (!appliedCorrectly)
            {
                // Not fully applied: with the flag still false the detach step does nothing, so
                // this only attaches, and only when a non-neutral owner holds the entity in
                // Claimed status.
                RecalculateBacterias(AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id));
            }
            else
            {
                // Applied and claimed: the existing bacterias are adopted as this level's set
                // without sending any command.
                _didRegister = true;
                _registeredLevel = level.Level;
            }
        }

        public override void Dispose()
        {
            // GetComponent results are null-checked here, unlike in Initialize.
            base.Dispose();
            var level = Entity.GetComponent<ILevelComponent>();
            if (level != null)
                level.OnLevelSet -= HandleLevelChanged;
            var claimable = Entity.GetComponent<IClaimableComponent>();
            if (claimable != null)
            {
                claimable.OnStatusSet -= HandleClaimedStatusSet;
                claimable.OnClaimedTeamSet -= HandleClaimedSet;
            }
        }

        private void HandleClaimedStatusSet(MapEntityClaimState claimedState)
        {
            // Any status outside these four throws.
            switch (claimedState)
            {
                case MapEntityClaimState.Claimed:
                    AttachBacterias();
                    break;
                case MapEntityClaimState.Raze:
                case MapEntityClaimState.Occupy:
                case MapEntityClaimState.Convert:
                    DeattachBacterias();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(claimedState), claimedState, null);
            }
        }

        private void HandleClaimedSet(int teamId)
        {
            RecalculateBacterias(teamId);
        }

        /// <summary>
        /// Detaches the bacterias of the previously registered level and reattaches for the new
        /// one. For example, a claimed entity going from level 1 to 2 loses level 1's bacterias and
        /// gains level 2's.
        /// </summary>
        private void HandleLevelChanged(int oldLevel, int newLevel)
            => RecalculateBacterias(AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id));

        /// <summary>
        /// Always detaches first. It reattaches only when the owner id is not -1, that team is not
        /// neutral, and the claim status is Claimed.
        /// </summary>
        private void RecalculateBacterias(int owningTeamId)
        {
            DeattachBacterias();
            if (owningTeamId != -1)
            {
                if (!AdventureFacade.Teams.Get(owningTeamId).GetIsNeutral())
                {
                    if (Entity.TryGetComponent<IClaimableComponent>(out var claimable))
                    {
                        // Reattach bacterias
                        if (claimable.Status == MapEntityClaimState.Claimed)
                        {
                            AttachBacterias();
                        }
                    }
                }
            }
        }

        private void AttachBacterias()
        {
            // Prevents a second set of bacterias from being added while one is registered.
            if (_didRegister)
                return;
            var level = Entity.GetComponent<ILevelComponent>().Level;
            var definition = GetDefinition(level);
            if (definition == null)
                return;
            foreach (var bacDef in definition.Bacterias)
            {
                // Sends one add command per definition entry, each targeting the entity's
                // IMapEntityState and carrying the level as ScalingLevel.
                _commandProcessor.ProcessServerRequest(new AddAdventureBacteriaCommand.Request(Entity.Id,
                    typeof(IMapEntityState),
                    bacDef.BacteriaType,
                    new BacteriaDuration(bacDef.DurationType, bacDef.DurationLength),
                    new BacteriaCasterInformation {ScalingLevel = level}));
            }

            // The level is recorded after the loop so that a later detach looks up this same
            // definition.
            _didRegister = true;
            _registeredLevel = level;
        }

        private void DeattachBacterias()
        {
            if (!_didRegister)
                return;
            var definition = GetDefinition(_registeredLevel);
            var removedBacterias = new List<BacteriaReference>();
            var bacteriasToRemove = new List<RemoveAdventureBacteriaCommand.Mapping>();
            foreach (var bacteriaDef in definition.Bacterias)
            {
                // Each definition entry claims a distinct matching bacteria, so two entries with
                // the same type and duration type remove two instances rather than the same one
                // twice. Entries with no match are skipped.
                var bacteriaReference = Entity.Bacterias.FirstOrDefault(x =>
                    x.BacteriaType == bacteriaDef.BacteriaType &&
                    x.Duration.Type == bacteriaDef.DurationType &&
                    !removedBacterias.Contains(x));

                if (bacteriaReference != null)
                {
                    removedBacterias.Add(bacteriaReference);
                    bacteriasToRemove.Add(new()
                    {
                        StateId = Entity.Id,
                        StateTypeName = typeof(IMapEntityState).AssemblyQualifiedName,
                        BacteriaReference = bacteriaReference
                    });
                }
            }
                    
            // All removals go out in a single request, which is sent even when nothing matched,
            // and the flag is cleared either way.
            _commandProcessor.ProcessServerRequest(new RemoveAdventureBacteriaCommand.Request(bacteriasToRemove));
            _didRegister = false;
        }

        /// <summary>
        /// Returns null when no entry has this level and throws when more than one does.
        /// </summary>
        private BacteriasPerLevelComponent.LevelDefinition GetDefinition(int level)
            => StaticData.Levels.SingleOrDefault(x => x.Level == level);

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
