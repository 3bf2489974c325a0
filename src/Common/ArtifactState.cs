/*
 * Holds the saved state of one artifact: its type, owning player, market seller team, inventory
 * slot and position, plus the bacteria references and statuses attached to it. The artifact counts
 * as enabled only while it is equipped, so assigning EquippedInSlot is what notifies listeners
 * through OnEnableStateChanged. Two instances are equal when their ids match.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common
{
    [Serializable]
    public class ArtifactState : IArtifactState, IBacteriaOwner
    {
        [SerializeField] private int _id;
        [SerializeField] private ArtifactTypes _type;
        [SerializeField] private int _owner;
        /// <summary>
        /// Starts in Stash, so a new artifact is unequipped and IsEnabled is false.
        /// </summary>
        [SerializeField] private InventorySlot _equippedInSlot = InventorySlot.Stash;
        [SerializeField] private int _positionIndex;
        [SerializeField] private int _artifactMarketSellerTeamId = -1;
        [SerializeField] private List<BacteriaReference> _bacterias = new List<BacteriaReference>();
        [SerializeField] private List<BacteriaOwnerStatus> _statuses = new List<BacteriaOwnerStatus>();

        /// <summary>
        /// Not marked for Unity serialization, so modifiers are not saved with the artifact.
        /// </summary>
        private List<BacteriaModifier> _bacteriaModifiers = new List<BacteriaModifier>();
        
        public ArtifactState(int id, ArtifactTypes type)
        {
            _id = id;
            _type = type;
        }

        #region IArtifactState Properties

        public int Id => _id;
        public int OwnerId { get => _owner; set => _owner = value; }

        public int MarketSellerTeamId { get => _artifactMarketSellerTeamId;  set => _artifactMarketSellerTeamId = value; }

        public InventorySlot EquippedInSlot
        {
            set
            {
                // Assigning the same slot again raises no event. Moving between two non-Stash
                // slots still raises it, passing true.
                if (!_equippedInSlot.Equals(value))
                {
                    _equippedInSlot = value;
                    OnEnableStateChanged.SafeInvoke(IsEnabled);
                }
            }

            get => _equippedInSlot;
        }

        public int PositionIndex { get => _positionIndex; set => _positionIndex = value; }
        
        public ArtifactTypes Type => _type;
        
        /// <summary>
        /// _owner starts at 0, so a new artifact reads as assigned until OwnerId is set below 0.
        /// </summary>
        public bool IsAssigned => _owner >= 0;
        public bool IsEquipped => _equippedInSlot != InventorySlot.Stash;

        /// <summary>
        /// The setter casts to List, so passing any other IList implementation throws
        /// InvalidCastException. The same holds for BacteriaModifiers and Statuses.
        /// </summary>
        public IList<BacteriaReference> Bacterias { get => _bacterias; set => _bacterias = (List<BacteriaReference>)value; }
        public IList<BacteriaModifier> BacteriaModifiers { get => _bacteriaModifiers; set => _bacteriaModifiers = (List<BacteriaModifier>)value; }
        public bool IsEnabled => IsEquipped;
        public Action<bool> OnEnableStateChanged { get; set; }
        public IList<BacteriaOwnerStatus> Statuses { get => _statuses; set => _statuses = (List<BacteriaOwnerStatus>)value; }
        public int Level => 1;

        #endregion

        public void PurgeBacteriaModifiers()
        {
        }

        public override bool Equals(object other)
        {
            return other is ArtifactState a && Id == a.Id;
        }

        #region Overrides for equality

        /// <summary>
        /// Returns the id, matching Equals, so hashed collections treat artifacts with the same id
        /// as one.
        /// </summary>
        public override int GetHashCode()
        {
            return Id;
        }

        #endregion
    }
}
