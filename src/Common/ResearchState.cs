/*
 * Holds one serializable research entry whose id, type and scope are set only at construction,
 * while owner, required map entity, statuses, bacterias and enabled flag can be changed later.
 * Setting IsEnabled raises OnEnableStateChanged with the new value, and only when the value
 * differs from the old one. Level always reports 1.
 */
using System;
using System.Collections.Generic;
using Fennelia.GameConfig;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Research;
using UnityEngine;

namespace SongsOfConquest.Common
{
	[Serializable]
	public class ResearchState : IResearchState, IBacteriaOwner
	{
		public ResearchState(int id, ResearchScope scope, ResearchTypes type)
		{
			_id = id;
			_type = type;
			_scope = scope;
		}

		[SerializeField] private int _id;
		[SerializeField] private ResearchTypes _type;

		public int Id => _id;
		public ResearchTypes Type => _type;

		[SerializeField] private int ownerId;

		public int OwnerId
		{
			get => ownerId;
			set => ownerId = value;
		}

		[SerializeField] private AdventureMapEntities _requiredMapEntity;
		
		public AdventureMapEntities RequiredMapEntity
		{
			get => _requiredMapEntity;
			set => _requiredMapEntity = value;
		}
		
		/// <summary>
		/// Starts at -1 and is compared with the entity id in GetTeamWideAndMapEntityResearch for
		/// local-scope entries.
		/// </summary>
		[SerializeField] private int _requiredMapEntityId = -1;
		
		public int RequiredMapEntityId
		{
			get => _requiredMapEntityId;
			set => _requiredMapEntityId = value;
		}

		[SerializeField] private List<BacteriaOwnerStatus> _statuses = new List<BacteriaOwnerStatus>();

		public IList<BacteriaOwnerStatus> Statuses
		{
			get => _statuses;
			// The setter casts to List, so the assigned IList must be a List<BacteriaOwnerStatus>
			// or an InvalidCastException is thrown; the same holds for the other list setters
			// here.
			set => _statuses = (List<BacteriaOwnerStatus>)value;
		}

		[SerializeField] private ResearchScope _scope;
		public ResearchScope Scope => _scope;

		[SerializeField] private bool _isEnabled = true;

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				// Compared before assigning so listeners hear only real transitions; setting the
				// same value twice raises no event.
				bool hasChanged = _isEnabled != value;
				_isEnabled = value;

				if (hasChanged)
				{
					OnEnableStateChanged.SafeInvoke(_isEnabled);
				}
			}
		}

		[SerializeField] private List<BacteriaReference> _bacterias = new List<BacteriaReference>();

		public IList<BacteriaReference> Bacterias
		{
			get => _bacterias;
			set => _bacterias = (List<BacteriaReference>)value;
		}

		/// <summary>
		/// Has no SerializeField, so Unity serialization skips this private list, unlike the other
		/// lists in this class.
		/// </summary>
		private List<BacteriaModifier> _bacteriaModifiers = new List<BacteriaModifier>();

		public IList<BacteriaModifier> BacteriaModifiers
		{
			get => _bacteriaModifiers;
			set => _bacteriaModifiers = (List<BacteriaModifier>)value;
		}

		public Action<bool> OnEnableStateChanged { get; set; }

		public int Level => 1;

		public void PurgeBacteriaModifiers()
		{
		}
	}
}
