/*
 * Map entity component tracking which team has claimed an entity, alongside its original and
 * intended owner teams and the team info it starts with. Claim changes go through SetClaimedTeam
 * and the owner setters, and listeners are told through the OnStatusSet and OnClaimedTeamSet
 * callbacks. The settable status sits next to settable round and building-count values tied to its
 * changes. Flags control whether claims may change during play, and income and bacteria rewards
 * are looked up by faction id and building tier.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Server;
using SongsOfConquest.Client;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public interface IClaimableComponent : ITeamComponent, IMapEntityComponent, IDisposable
	{
		string Identifier { get; }
		
		Action<MapEntityClaimState> OnStatusSet { get; set; }
		Action<int> OnClaimedTeamSet { get; set; }
		int ClaimedTeamId { get; }
		int OriginalOwnerTeamId { get; }
		int IntendedOwnerTeamId { get; }

		bool IsClaimed { get; }

		bool AllowChangesDuringGamePlay { get; }
		NoChangeClaimMode NoChangeClaimMode { get; }
		
		/// <summary>
		/// The amount of fields around this entity one is able to see.
		/// </summary>
		int ViewRadius { get; }

		void SetClaimedTeam(int teamId);

		void SetOriginalOwnerTeamId(int originalTeamId);

		void SetIntendedOwnerTeamId(int teamId);

		StartingTeamInfo StartingTeamInfo { get; }
		bool IsClaimedFromStart { get; }

		MapEntityClaimState Status { get; set; }
		int RoundWhenStatusChanged { get; set; }
		int AmountOfBuildingsWhenStatusChanged { get; set; }

		string SoundKey { get; }

		IncomeDefinition GetIncomeReward(int factionId, int buildingTier);
		
		SerializableBacteriaDef GetBacteriaReward(int factionId, int buildingTier);
	}
}
