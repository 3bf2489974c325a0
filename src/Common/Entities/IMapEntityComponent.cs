using System;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server;
using Zenject;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// A single behaviour on a map entity. Setup runs immediately after creation, and Initialize
    /// and LateInitialize run after that.
    /// </summary>
    public interface IMapEntityComponent : IDisposable
    {
        void Initialize();

		void LateInitialize();

		/// <summary>
		/// <para>should return the name key that should be used by the client when interacting.</para>
		/// <para>example:</para>
		/// <para>Building Marketplace contains OwnerTeam, BuildingProgress, Recruitment components.</para>
		/// <para>NameKey is returned by Recruitment component:</para>
		/// <para>- if there are available troops -> should return "Buildings.Marketplace.Recruitment.Title"</para>
		/// <para>- else should return "Buildings.Marketplace.Recruitment.Empty.Title"</para>
		/// </summary>
		string GetNameKey();

		/// <summary>
		/// Type of the identifier component that takes care of this component's behavior.
		/// </summary>
		Type CommonComponentType { get; }

		/// <summary>
		/// Supplied immediately after creation.
		/// </summary>
		void Setup(IMapEntityComponentStaticData staticData, int priority);

		/// <summary>
		/// Defines the priority at which Interact and CanInteract calls are edited when many components are given on an entity.
		/// </summary>
		int Priority { get; }

        /// <summary>
        /// Each method answers for this component alone; the entity combines the answers in
        /// Priority order.
        /// </summary>
        bool DidVisit(int interactorId);

        IDetails GetDidVisitDetails(int interactorId);

        IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload);

        float GetInteractionCost(int interactorId);

        MapEntityValidationResult CanInteract(int interactorId);

        bool IsActive();

        MapEntityValidationResult CanSelect(int teamId);

		MapEntityValidationResult CanTrigger(int interactorId, float distance);
    }

	/// <summary>
	/// Carries the pre-visit arguments as one value, so the signature stays the same when a field
	/// is added.
	/// </summary>
	public struct MapEntityPreVisitPayload
	{
		public int InteractorId;
		public bool IsGuarded;
		public ScoutingDetailLevel ScoutingDetailLevel;
		public string ScoutingProvider;
		public bool ShowInteraction;
	}

	/// <summary>
	/// Creates the data for a component and names the concrete type to use on the server, client
	/// and AI sides.
	/// </summary>
	public interface IMapEntityComponentBlueprint
	{
        IMapEntityComponentOverridableData CreateOverridableData();

        IMapEntityComponentStaticData CreateStaticData();

        Type ServerComponentType { get; }

        Type ClientComponentType { get; }

        Type AIComponentType { get; }

        /// <summary>
        /// Passed to the component through Setup.
        /// </summary>
        int Priority { get; }

        string Name { get; }

        bool IsVisibleInLevelEditor { get; }

        int MapEditorDisplayPriority { get; }
	}

    /// <summary>
    /// The server-side component, which also applies the results of interacting and triggering.
    /// </summary>
    public interface IServerMapEntityComponent : IMapEntityComponent
    {
		void HandleInteractResult(int interactorId, IMapEntityResult result);

        void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder);
    }
}
