/*
 * Defines the map entity contract and its blueprint, plus the categories, seed type and validation
 * result used with them. An entity wraps an IMapEntityState and a set of components looked up by
 * generic or runtime type, and answers interaction, visit, selection and trigger queries along
 * with visit details and interaction cost. A blueprint describes one entity type by a ushort id
 * and creates overridable data and separate server, client and AI entities from a state,
 * optionally through a Zenject container. A validation result pairs a result type with the
 * component type and localization and sound keys.
 */
using System;
using System.Collections.Generic;
using Fennelia.GameConfig;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.GameActions;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public enum MapEntityCategory
	{
		Pickup,
		Effect,
		Town,
		Hostile,
		Artifact,
		ResourceGenerator,
		Settlement,
		Objective,
		Utility,
		Obstacle,
		Hidden,
		Trigger,
		TroopDwelling,
		Artistic,
		Merchant,
		Story,

		TownWallGate,
		TownWallGarrison,

		/// <summary>
		/// Explicit values from 94 upward stand apart from the sequential members above, which run
		/// from Pickup at 0 to TownWallGarrison at 17.
		/// </summary>
		AI = 94,
		Experience = 95,
		Spell = 96,
		Building = 97,
		BuildSite = 98,
		Uncategorized = 99,
		Unlisted = 100, // used to show in editor but not in actual game (gateways, transfer region)
		Developer = 128,
		Ship = 129,
		Sinkhole = 130,
		Fairy = 131,
		Treasure = 132,
		/// <summary>
		/// These aliases reuse earlier values, for example Shrine, Location and Adventure all equal
		/// Utility (8), so they cannot be told apart once stored and a switch cannot list more than
		/// one of them.
		/// </summary>
		Resource = Pickup,
		Shrine = Utility,
		Dwelling = TroopDwelling,
		Mine = ResourceGenerator,
		Location = Utility,
		Adventure = Utility,
		MapObject = Pickup,
	}

	public enum MapEntityEditorCategory
	{
		/// <summary>
		/// Values are explicit and out of declaration order, so ordering by value differs from
		/// source order: Hostiles is 2 while Merchants, declared earlier, is 10.
		/// </summary>
		Missing = 0,
		Player = 1,
		Experience = 5,
		Merchants = 10,
		ResourceGenerators = 3,
		Hostiles = 2,
		Pickups = 4,
		Artifacts = 6,
		PermanentBuffs = 7,
		TemporaryBuffs = 8,
		Dwellings = 9,
		Objectives = 12,
		Vision = 15,
		Utilities = 102,
		Teleportation = 104,
		MagicBarrier = 105,
		Hidden = 254,
		Deprecated = 253,
		Developer = 255,
	}

	public interface IMapEntity : IGameActionProvider
	{
		IMapEntityState State { get; }
		
		string Name { get; }

		int Id { get; }

		ushort BlueprintId { get; }

		string NameKey { get; }

		bool TryGetCustomNameKey(out string customNameKey);

		bool IsEnabled { get; }

		IList<BacteriaReference> Bacterias { get; set; }
		
		IList<BacteriaModifier> BacteriaModifiers { get; set; }
		
		List<InteractionStats> InteractionStats { get; }

		List<InteractionStats> TriggerStats { get; }

		MapEntityCategory Category { get; }

		MapEntityEditorCategory EditorCategory { get; }
		
		bool IsVisibleInGame { get; }
		
		bool IsVisibleOnMinimap { get; }

		Vector2Int Position { get; }

        bool HasComponent<T>() where T : IMapEntityComponent;

        bool HasComponent(Type type);

        T GetComponent<T>() where T : class, IMapEntityComponent;

        IMapEntityComponent GetComponent(Type type);

        bool TryGetComponent<T>(out T component) where T : class, IMapEntityComponent;

		T GetComponentOverridableData<T>()
			where T : class, IMapEntityComponentOverridableData;

		bool CanInteract(int interactorId, bool validateInteractionCost = true);

		/// <summary>
		/// Overload that also hands back the validation results behind the answer.
		/// </summary>
		bool CanInteract(int interactorId, out IEnumerable<MapEntityValidationResult> validations);

        bool IsActive();

		bool DidVisit(int interactorId);

        IDetails GetDidVisitDetails(int interactorId);

        IDetails GetPreVisitDetails(int interactorId, bool isGuarded, ScoutingDetailLevel scoutingDetailLevel, string scoutingProvider, bool showInteractInstruction);

		float GetInteractionCost(int interactorId);

		bool CanSelect(int teamId);

		bool CanTrigger(int interactorId, float distance);

		/// <summary>
		/// Variant of CanTrigger that retrieves result of all validations from all components.
		/// Should be used when detailed information is needed.
		/// </summary>
		bool CanTrigger(int interactorId, float distance, out MapEntityValidationResult[] allValidations);

		string TriggerIdentifier { get; }

		IMapEntityComponent[] AllComponents { get; }
	}

	public enum RandomSeedType
	{
		PerCommander,
		PerTeam,
		PerGameInstance,
	}

	public struct MapEntityValidationResult
	{
		/// <summary>
		/// Only the first four members have distinct values (0 to 3), and every later name is an
		/// alias of one of them; for example Cancel and Disallow both equal IgnoreAndStop, so a
		/// switch cannot have separate cases for them.
		/// </summary>
		public enum ResultType
		{
			InteractAndProceed,
			IgnoreAndStop,
			IgnoreAndProceed,
			InteractAndStop,
			Valid = InteractAndProceed,
			InvalidHovering = IgnoreAndProceed,
			EvaluateAndProceed = IgnoreAndProceed,
			Interact = InteractAndProceed,
			Inhibit = IgnoreAndProceed,
			Proceed = InteractAndProceed,
			Cancel = IgnoreAndStop,
			Allow = InteractAndProceed,
			Disallow = IgnoreAndStop,
			NothingToSee = IgnoreAndProceed,
			Success = InteractAndProceed,
			SuccessAndStop = InteractAndStop,
		}
		
		public ResultType Result;

		public Type ComponentType;

		public string LocalizationKey;

		public string SoundKey;
		
		public bool UseSmallerNotification;
	}

	public interface IMapEntityBlueprint
	{
        ushort Id { get; }

        UnityEngine.Sprite Portrait { get;  }
		/// <summary>
		/// Portrait and pivot lookups take a building level, alongside the level-independent
		/// Portrait and PortraitPivot properties.
		/// </summary>
		UnityEngine.Sprite GetPortrait(int buildingLevel);
		UnityEngine.Vector2 GetPortraitPivot(int buildingLevel);
		bool HasPortrait(int buildingLevel);

		UnityEngine.Vector2 PortraitPivot { get;  }

		float LargePortraitScale { get; }

        string NameKey { get; }

		string DescriptionKey { get; }

		bool ShowDescriptionInMinimenu { get; }

		MapEntityCategory Category { get; }

		MapEntityEditorCategory EditorCategory { get; }
		
		bool IsVisibleInGame { get; }
		
		List<SerializableBacteriaDef> BacteriaDefinitions { get; }

		IMapEntityComponentOverridableData[] CreateData();

		/// <summary>
		/// The server, client and AI factories take the same state and an optional DI container
		/// that defaults to null.
		/// </summary>
		IMapEntity CreateServerEntity(IMapEntityState state, Zenject.DiContainer container = null);
		
		IMapEntity CreateClientEntity(IMapEntityState state, Zenject.DiContainer container = null);

		IAIMapEntity CreateAIEntity(IMapEntityState state, Zenject.DiContainer container = null);

		bool HasComponentBlueprint<T>() where T : class, IMapEntityComponentBlueprint;

		bool TryGetComponentBlueprint<T>(out T blueprint) where T : class, IMapEntityComponentBlueprint;

		T GetComponentBlueprint<T>() where T : class, IMapEntityComponentBlueprint;

		/// <summary>
		/// T1 names the component blueprint type to look for and T2 the overridable data type to
		/// produce.
		/// </summary>
		T2 TryCreateOverridableData<T1, T2>() 
			where T1 : class, IMapEntityComponentBlueprint
			where T2 : class, IMapEntityComponentOverridableData;

		IMapEntityComponentBlueprint[] AllComponents { get; }

		/// <summary>
		/// Availability depends on a game config and a content profile.
		/// </summary>
		bool IsAvailable(IGameConfig gameConfig, ContentProfileType forContentProfile);

		/// Allows to configure which category of map entities is allowed to be drawn on top of decorations
		bool AllowToBeDrawnOnTopOfDecorations { get; }
	}
}
