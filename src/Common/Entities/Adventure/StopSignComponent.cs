/*
 * Lets a map entity block movement for each team separately. It stores one status per each of
 * eight player slots, plus an identifier, set in the level editor. The common component registers
 * itself as provider for the entity's location component in LateInitialize and answers
 * IsBlockedFor from the matching slot. ApplyChange can rewrite a slot at runtime. When the
 * overridable data is missing, every team counts as blocked and changes are ignored.
 */
using System;
using SongsOfConquest;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class StopSignComponent : AbstractMapEntityComponentBlueprint
	{
	    public override IMapEntityComponentOverridableData CreateOverridableData()
	    {
		    return new StopSignComponentOverridableData();
	    }

		public override Type ClientComponentType => typeof(ClientStopSignComponent);

		public override Type ServerComponentType => typeof(ServerStopSignComponent);
		
    }

    [Serializable]
    public class StopSignComponentOverridableData : IMapEntityComponentOverridableData
    {

        /// <summary>
        /// GetBlockingStatusForTeam maps the slots to team ids in order: Player1 to 0 through
        /// Player8 to 7.
        /// </summary>
        [LevelEditor("DataTypes/StartingTeamType/Player1", false, Fennelia.Utilities.ContentProfileType.Any)]
		public StopSignBlockingStatus Player1;
		[LevelEditor("DataTypes/StartingTeamType/Player2", false, Fennelia.Utilities.ContentProfileType.Any)]
		public StopSignBlockingStatus Player2;
		[LevelEditor("DataTypes/StartingTeamType/Player3", false, Fennelia.Utilities.ContentProfileType.Any)]
		public StopSignBlockingStatus Player3;
		[LevelEditor("DataTypes/StartingTeamType/Player4", false, Fennelia.Utilities.ContentProfileType.Any)]
		public StopSignBlockingStatus Player4;
		[LevelEditor("DataTypes/StartingTeamType/Player5", false, Fennelia.Utilities.ContentProfileType.Any)]
		public StopSignBlockingStatus Player5;
		[LevelEditor("DataTypes/StartingTeamType/Player6", false, Fennelia.Utilities.ContentProfileType.Any)]
		public StopSignBlockingStatus Player6;
		[LevelEditor("DataTypes/StartingTeamType/Player7", false, Fennelia.Utilities.ContentProfileType.Any)]
		public StopSignBlockingStatus Player7;
		[LevelEditor("DataTypes/StartingTeamType/Player8", false, Fennelia.Utilities.ContentProfileType.Any)]
		public StopSignBlockingStatus Player8;


		/// <summary>
		/// Copies the identifier and all eight statuses. other must not be null, because its fields
		/// are read directly.
		/// </summary>
		public void CopyFrom(StopSignComponentOverridableData other)
		{
			Identifier = other.Identifier;
			Player1 = other.Player1;
			Player2 = other.Player2;
			Player3 = other.Player3;
			Player4 = other.Player4;
			Player5 = other.Player5;
			Player6 = other.Player6;
			Player7 = other.Player7;
			Player8 = other.Player8;
		}

        /// <summary>
        /// Defaults to empty. The Identifier property also returns empty when no overridable data
        /// exists.
        /// </summary>
        [LevelEditor("LevelEditor/Identifier", false, Fennelia.Utilities.ContentProfileType.Any)]
        public string Identifier = "";
	}
	
	
    public abstract class CommonStopSignComponent :  AbstractMapEntityComponent<StopSignComponentOverridableData, EmptyMapEntityComponentStaticData, IStopSignComponent>, IStopSignComponent, ILocationComponentProvider
    {

        /// <summary>
        /// True only for the On status. For example, team 2 is blocked when Player3 is On, and any
        /// id outside 0 to 7 is always blocked.
        /// </summary>
        public bool IsBlockedFor(int teamId)
        {
            return GetBlockingStatusForTeam(teamId) == StopSignBlockingStatus.On;
        }


        /// <summary>
        /// Gets if the StopSign should block the teamId
        /// </summary>
        private StopSignBlockingStatus GetBlockingStatusForTeam(int teamId)
		{
			if (OverridableData == null)
			{
				return StopSignBlockingStatus.On;
			}

			// For example, teamId 7 reads Player8, while -1 or 8 fall to the default and count as
			// On.
			return teamId switch
			{
				0 => OverridableData.Player1, 
				1 => OverridableData.Player2,
				2 => OverridableData.Player3,
				3 => OverridableData.Player4,
				4 => OverridableData.Player5,
				5 => OverridableData.Player6,
				6 => OverridableData.Player7,
				7 => OverridableData.Player8,
				_ => StopSignBlockingStatus.On
            };
		}

		/// <summary>
		/// Hooks this component in as the provider of the entity's location component, if the
		/// entity has one, before the base late initialization runs.
		/// </summary>
		public override void LateInitialize()
		{
			if (Entity.TryGetComponent<ILocationComponent>(out var component))
			{
				component.SetProvider(this);
			}
			base.LateInitialize();
		}

		public string Identifier
		{
			get
			{
				if (OverridableData == null)
				{
					return string.Empty;
				}
				return OverridableData.Identifier;
			}
		}

		/// <summary>
		/// Writes into the overridable data in place, so IsBlockedFor reflects the change straight
		/// away. Team values other than Player1 to Player8 leave every slot unchanged.
		/// </summary>
		public void ApplyChange(StopSignChange change)
		{
			if (OverridableData == null)
			{
				return;
			}
			switch (change.Team.Team)
			{
				case StartingTeamType.Player1:
					OverridableData.Player1 = change.Status;
					break;
				case StartingTeamType.Player2:
					OverridableData.Player2 = change.Status;
					break;
				case StartingTeamType.Player3:
					OverridableData.Player3 = change.Status;
					break;
				case StartingTeamType.Player4:
					OverridableData.Player4 = change.Status;
					break;
				case StartingTeamType.Player5:
					OverridableData.Player5 = change.Status;
					break;
				case StartingTeamType.Player6:
					OverridableData.Player6 = change.Status;
					break;
				case StartingTeamType.Player7:
					OverridableData.Player7 = change.Status;
					break;
				case StartingTeamType.Player8:
					OverridableData.Player8 = change.Status;
					break;
			}
		}
	}

    /// <summary>
    /// The client and server variants add no behaviour beyond the common blocking logic.
    /// </summary>
    public class ClientStopSignComponent : CommonStopSignComponent, IClientMapEntityComponent
    {

    }
    
    public class ServerStopSignComponent : CommonStopSignComponent, IServerMapEntityComponent
	{
		
		public void HandleInteractResult(int interactorId, IMapEntityResult result)
		{
	
		}

		public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
		{
			
		}
	}

	/// <summary>
	/// Describes one runtime change: the status to write and the team slot it targets, which
	/// ApplyChange reads through Team.Team.
	/// </summary>
	[Serializable]
	public class StopSignChange
	{
        [LevelEditor("StopSignComponent/Change/Status", false, Fennelia.Utilities.ContentProfileType.Any)]
        public StopSignBlockingStatus Status;
        [LevelEditor("LevelEditor/Team", false, Fennelia.Utilities.ContentProfileType.Any)]
		public StartingTeamInfo Team = new StartingTeamInfo();
	}
}
