/*
 * Replaces and reapplies bacteria modifiers on adventure state objects. A Request or Response
 * holds change sets, and each change set names a target by id and assembly-qualified type name and
 * lists Apply or Remove changes. The validator requires a server-created request whose targets all
 * resolve. The builder forwards the change-set array unchanged. The executor edits each owner's
 * modifier list in order and then reapplies the modifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Bacterias
{
	public class ChangeAdventureBacteriaModifierCommand : ICommandContainer
	{
		/// <summary>
		/// Shared by Request and Response for logging. A change set with TargetId 5 and one Apply
		/// change adding 3 of modifier type T renders as "[Id: 5. Apply 3 T;],". Every set ends
		/// with a trailing comma.
		/// </summary>
		private static string GetDebugInfoFromChangeSets(ModifierChangeSet[] changeSets)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < changeSets.Length; i++)
			{
				ModifierChangeSet modifierChangeSet = changeSets[i];
				stringBuilder.Append("[");
				stringBuilder.Append($"Id: {modifierChangeSet.TargetId}. ");
				for (int j = 0; j < modifierChangeSet.Changes.Length; j++)
				{
					ModifierChangeSet.Change change = modifierChangeSet.Changes[j];
					stringBuilder.Append($"{change.ChangeType} {change.Modifier.AmountToAdd} {change.Modifier.Type};");
				}
				stringBuilder.Append("],");
			}
			return stringBuilder.ToString();
		}

		public class Request : IDebuggableCommandRequest
		{
			public ModifierChangeSet[] ChangeSets;

			public Request(int targetId, Type targetType, BacteriaModifier modifier, BacteriaModifierChangeType changeType)
			{
				ChangeSets = new ModifierChangeSet[1]
				{
					new ModifierChangeSet
					{
						TargetId = targetId,
						TargetTypeName = targetType.AssemblyQualifiedName,
						Changes = new ModifierChangeSet.Change[1]
						{
							new ModifierChangeSet.Change
							{
								Modifier = modifier,
								ChangeType = changeType
							}
						}
					}
				};
			}

			public Request(ModifierChangeSet[] changeSets)
			{
				ChangeSets = changeSets;
			}

			public string GetDebugInfo()
			{
				return GetDebugInfoFromChangeSets(ChangeSets);
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			/// <summary>
			/// A null or empty ChangeSets array fails. Otherwise the loop stops at the first change
			/// set that is not server-created or whose owner cannot be found, and the result is
			/// built from the success flag.
			/// </summary>
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				if (request.ChangeSets == null || request.ChangeSets.Length == 0)
				{
					return Fail();
				}
				bool success = true;
				for (int i = 0; i < request.ChangeSets.Length; i++)
				{
					ModifierChangeSet modifierChangeSet = request.ChangeSets[i];
					Type typeFromHandle = Type.GetType(modifierChangeSet.TargetTypeName);
					if (!info.isServerCreatedRequest || _adventureFacade.Bacterias.GetOwner(modifierChangeSet.TargetId, typeFromHandle) == null)
					{
						success = false;
						break;
					}
				}
				return new ValidationResult(success);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			/// <summary>
			/// The response reuses the same ChangeSets array instance as the request. No ids are
			/// generated and nothing is filtered.
			/// </summary>
			protected override void Build(Request request, int clientID)
			{
				Add(new Response(request.ChangeSets));
			}
		}

		public class Response : IDebuggableCommandResponse
		{
			public ModifierChangeSet[] ChangeSets;

			public Response(ModifierChangeSet[] changeSets)
			{
				ChangeSets = changeSets;
			}

			/// <summary>
			/// Mirrors the single-change Request constructor so that a one-change response can be
			/// built directly.
			/// </summary>
			public Response(int targetId, Type targetType, BacteriaModifier modifier, BacteriaModifierChangeType changeType)
			{
				ChangeSets = new ModifierChangeSet[1]
				{
					new ModifierChangeSet
					{
						TargetId = targetId,
						TargetTypeName = targetType.AssemblyQualifiedName,
						Changes = new ModifierChangeSet.Change[1]
						{
							new ModifierChangeSet.Change
							{
								Modifier = modifier,
								ChangeType = changeType
							}
						}
					}
				};
			}

			public string GetDebugInfo()
			{
				return GetDebugInfoFromChangeSets(ChangeSets);
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// Each change set is handled on its own. A target that is not found only logs a
				// warning and is skipped, so the remaining sets are still applied.
				for (int i = 0; i < response.ChangeSets.Length; i++)
				{
					ModifierChangeSet modifierChangeSet = response.ChangeSets[i];
					Type targetType = Type.GetType(modifierChangeSet.TargetTypeName);
					IBacteriaOwner owner = _adventureFacade.Bacterias.GetOwner(modifierChangeSet.TargetId, targetType);
					if (owner != null)
					{
						ModifyBacteriaOwner(owner, modifierChangeSet.Changes);
					}
					else
					{
						Debug.LogWarning($"Could not find a bacteria owner to apply modifier changes for id:{modifierChangeSet.TargetId} and type:{modifierChangeSet.TargetTypeName}");
					}
				}
			}

			/// <summary>
			/// The order matters. PurgeBacteriaModifiers runs before the list is touched, the
			/// changes are applied in array order, and ApplyAllModifiers runs once after all of
			/// them. For example, Apply and then Remove of the same UniqueId leaves no entry, while
			/// Remove and then Apply leaves one.
			/// </summary>
			private void ModifyBacteriaOwner(IBacteriaOwner bacteriaOwner, ModifierChangeSet.Change[] changes)
			{
				bacteriaOwner.PurgeBacteriaModifiers();
				if (bacteriaOwner.BacteriaModifiers == null)
				{
					bacteriaOwner.BacteriaModifiers = new List<BacteriaModifier>();
				}
				for (int i = 0; i < changes.Length; i++)
				{
					ModifierChangeSet.Change change = changes[i];
					switch (change.ChangeType)
					{
					case BacteriaModifierChangeType.Apply:
						bacteriaOwner.BacteriaModifiers.Add(change.Modifier);
						break;
					// Remove casts the list to List<BacteriaModifier>, which holds when the list
					// was created just above. It deletes every modifier sharing the UniqueId, and
					// does nothing if none match.
					case BacteriaModifierChangeType.Remove:
						((List<BacteriaModifier>)bacteriaOwner.BacteriaModifiers).RemoveAll((BacteriaModifier x) => x.UniqueId == change.Modifier.UniqueId);
						break;
					// Any other change type throws. That stops the remaining changes and skips
					// ApplyAllModifiers for this owner.
					default:
						throw new InvalidOperationException("Not supported! target type:" + change.ChangeType);
					}
				}
				bacteriaOwner.ApplyAllModifiers();
			}
		}
	}
}
