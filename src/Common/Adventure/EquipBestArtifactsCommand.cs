/*
 * Works out which owned artifacts a commander should wear and queues the moves that put them on.
 * The validator accepts a request only when the commander exists and its team is AI-controlled,
 * the request was created by the server, or the sending client belongs to that team. The response
 * builder sorts the commander's artifacts once by descending power and hands that list to per-slot
 * helpers. Each helper compares its best candidate with what is already equipped and adds pickup
 * or rearrange requests only where they differ. The builder changes no state directly; every
 * change comes from the nested commands it adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
	public class EquipBestArtifactsCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int CommanderId;

			public Request(int commanderId)
			{
				this.CommanderId = commanderId;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				var commander = _adventureFacade.Commanders.Get(request.CommanderId);
				if (commander == null)
					return Fail();
				var commanderTeam = _adventureFacade.Teams.Get(commander.TeamId);

				bool isAIPlayer = commanderTeam.IsAiPlayer();
				return new ValidationResult(isAIPlayer || info.isServerCreatedRequest || _adventureFacade.Teams.GetContainsClient(commanderTeam.Id, clientID));
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			ICommonAdventureFacade _adventureFacade;

			[Inject]
			IArtifactInventory _inventory;
			[Inject]
			private IArtifactLookup _artifactLookup;

			protected override void Build(Request request, int clientID)
			{
				// Each artifact is paired with its definition once, so later filters can read Slot
				// and Power without repeating the lookup. ThenBy on Id gives a fixed order when
				// powers tie; for example, two power-5 artifacts with ids 9 and 4 come out as 4
				// first.
				var orderedArtifacts = _adventureFacade.Artifacts.GetForOwner(request.CommanderId)
					.Select(a => (artifact: a, definition: _artifactLookup.GetDefinition(a.Type)))
					.OrderByDescending(tuple => tuple.definition.Power).ThenBy(tuple => tuple.artifact.Id).ToList();
				// With no owned artifacts there is nothing to equip, so no commands are added.
				if (orderedArtifacts.Count == 0)
					return;

				// The four single-piece slots are handled first, each independently of the others,
				// before the hand-held and trinket helpers run.
				EquipStrongestArtifactForSlot(InventorySlot.Head, request.CommanderId, orderedArtifacts);
				EquipStrongestArtifactForSlot(InventorySlot.Chest, request.CommanderId, orderedArtifacts);
				EquipStrongestArtifactForSlot(InventorySlot.Hands, request.CommanderId, orderedArtifacts);
				EquipStrongestArtifactForSlot(InventorySlot.Feet, request.CommanderId, orderedArtifacts);

				EquipStrongestArtifactsForHands(request.CommanderId, orderedArtifacts);
				EquipTrinkets(request.CommanderId, orderedArtifacts);
			}

			private void EquipStrongestArtifactForSlot(InventorySlot slot, int commanderId, List<(IArtifactState artifact, IArtifactDataDefinition definition)> orderedArtifacts)
			{
				// The list is already sorted, so the first match is the strongest candidate for
				// the slot. The match compares the integer values of ArtifactSlot and
				// InventorySlot, so the members for these slots must share numbers across the two
				// enums.
				var strongestArtifact = orderedArtifacts.Where(tuple => (int)tuple.definition.Slot == (int)slot).Select(tuple => tuple.artifact).FirstOrDefault();
				if (strongestArtifact == null)
					return;

				var equippedArtifacts = _adventureFacade.Artifacts.GetForOwner(commanderId, slot);
				// A pickup is requested when the slot is empty or when its first equipped artifact
				// is a different one; if the best artifact is already there, nothing is added.
				if (equippedArtifacts.Length == 0 || equippedArtifacts[0].Id != strongestArtifact.Id)
					Add(new PickupArtifactCommand.Request(strongestArtifact.Id, commanderId));
			}

			private void EquipTrinkets(int commanderId, List<(IArtifactState artifact, IArtifactDataDefinition definition)> orderedArtifacts)
			{
				// At most the three strongest trinkets are considered. One that is already
				// equipped is skipped but still uses up one of the three places.
				var powerfulTrinkets = orderedArtifacts.Where(tuple => tuple.definition.Slot == ArtifactSlot.AnyTrinket)
					.Select(tuple => tuple.artifact).Take(3);
				var equippedTrinkets = _adventureFacade.Artifacts.GetEquippedArtifactsFromSlot(ArtifactSlot.AnyTrinket, commanderId);
				foreach(var powerfulTrinket in powerfulTrinkets)
				{
					bool isNotAlreadyEquipped = equippedTrinkets.All(et => et.Id != powerfulTrinket.Id);
					if (isNotAlreadyEquipped)
						Add(new PickupArtifactCommand.Request(powerfulTrinket.Id, commanderId));
				}
			}

			/// <summary>
			/// Chooses between a single both-hands artifact and up to two one-handed ones. The
			/// candidates are the two strongest AnyHand artifacts plus the strongest MainHand and
			/// OffHand ones, cut back to the best two by power. The both-hands artifact wins only
			/// if its power is strictly greater than the pair's sum. For example, a both-hands
			/// artifact of power 10 against one-handed artifacts of 6 and 4 (sum 10) loses, so the
			/// pair is equipped.
			/// </summary>
			private void EquipStrongestArtifactsForHands(int commanderId, List<(IArtifactState a, IArtifactDataDefinition definition)> orderedArtifacts)
			{
				(IArtifactState a, IArtifactDataDefinition definition)? mainHand =
					orderedArtifacts.Any(a => a.definition.Slot == ArtifactSlot.MainHand) ?
					orderedArtifacts.First(a => a.definition.Slot == ArtifactSlot.MainHand) : null;
				(IArtifactState a, IArtifactDataDefinition definition)? offHand =
					orderedArtifacts.Any(a => a.definition.Slot == ArtifactSlot.OffHand) ?
					orderedArtifacts.First(a => a.definition.Slot == ArtifactSlot.OffHand) : null;
				(IArtifactState a, IArtifactDataDefinition definition)? bothHands =
					orderedArtifacts.Any(a => a.definition.Slot == ArtifactSlot.BothHands) ?
					orderedArtifacts.First(a => a.definition.Slot == ArtifactSlot.BothHands) : null;

				var oneHandedArtifacts = orderedArtifacts.Where(a => a.definition.Slot == ArtifactSlot.AnyHand).Take(2).ToList();
				if (mainHand.HasValue)
					oneHandedArtifacts.Add(mainHand.Value);
				if (offHand.HasValue)
					oneHandedArtifacts.Add(offHand.Value);
				// OrderByDescending is stable, so when powers tie the AnyHand artifacts, which
				// were added first, stay ahead of the MainHand and OffHand ones.
				oneHandedArtifacts = oneHandedArtifacts.OrderByDescending(a => a.definition.Power).Take(2).ToList();
				var oneHandedPower = oneHandedArtifacts.Sum(tuple => tuple.definition.Power);

				var equippedArtifactsIds = _adventureFacade.Artifacts.GetEquippedArtifactsFromSlot(ArtifactSlot.AnyHand, commanderId).Select(a => a.Id).ToArray();

				if (bothHands.HasValue && bothHands.Value.definition.Power > oneHandedPower)
				{
					if(!equippedArtifactsIds.Contains(bothHands.Value.a.Id))
						Add(new PickupArtifactCommand.Request(bothHands.Value.a.Id, commanderId));
				}
				else if (oneHandedArtifacts.Count != 0)
				{
					if (oneHandedArtifacts.Count == 1)
					{
						var artefact = oneHandedArtifacts[0].a;
						if (!equippedArtifactsIds.Contains(artefact.Id))
							Add(new PickupArtifactCommand.Request(artefact.Id, commanderId));
					}
					else if (oneHandedArtifacts.Count == 2)
					{
						// Reorders the pair so that a MainHand-only artifact lands first and an
						// OffHand-only artifact second, with AnyHand artifacts filling whichever
						// place is left. For example, [OffHand, MainHand] and [AnyHand, MainHand]
						// are both reversed, while [MainHand, AnyHand] keeps its order.
						if (oneHandedArtifacts[0].definition.Slot == ArtifactSlot.OffHand || oneHandedArtifacts[1].definition.Slot == ArtifactSlot.MainHand)
							oneHandedArtifacts.Reverse();
						var mainHandArtefact = oneHandedArtifacts[0].a;
						var offHandArtefact = oneHandedArtifacts[1].a;

						var currentlyEquippedMainHandArtifacts = _adventureFacade.Artifacts.GetForOwner(commanderId, InventorySlot.MainHand);
						var currentlyEquippedOffHandArtifacts = _adventureFacade.Artifacts.GetForOwner(commanderId, InventorySlot.OffHand);
						// The queue is built once, so artifacts displaced from the main hand and
						// the off hand each get a different free backpack position. If fewer
						// positions are free than artifacts are displaced, Dequeue throws
						// InvalidOperationException.
						var freeBackpackPositionIndexes = new Queue<int>(_inventory.GetFreeBackpackPositionIndexes(commanderId));

						if (currentlyEquippedMainHandArtifacts.All(a => a.Id != mainHandArtefact.Id))
						{
							foreach (var eq in currentlyEquippedMainHandArtifacts)
								Add(new RearrangeArtifactCommand.Request(eq.Id, InventorySlot.None, freeBackpackPositionIndexes.Dequeue()));
							// Whatever occupies the slot is first sent to the backpack, and only
							// then is the chosen artifact moved into the main hand.
							Add(new RearrangeArtifactCommand.Request(mainHandArtefact.Id, InventorySlot.MainHand, 0));
						}
						if (currentlyEquippedOffHandArtifacts.All(a => a.Id != offHandArtefact.Id))
						{
							foreach (var eq in currentlyEquippedOffHandArtifacts)
								Add(new RearrangeArtifactCommand.Request(eq.Id, InventorySlot.None, freeBackpackPositionIndexes.Dequeue()));
							Add(new RearrangeArtifactCommand.Request(offHandArtefact.Id, InventorySlot.OffHand, 0));
						}
					}
					else
						Debug.LogError("More than two one-handed artifacts set to be equipped in EquipBestArtifactsCommand");
				}
			}
		}
	}
}
