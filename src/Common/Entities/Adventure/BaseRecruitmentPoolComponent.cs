/*
 * Shared base types for recruitment-pool map entities. The blueprint class carries an interaction
 * sound key into static data. The generic common class lets the owning team use a claimed pool,
 * and opens the troop purchase menu for the interacting commander using that sound.
 */
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure {
	/// <summary>
	/// Sealed Priority means every recruitment-pool blueprint reports 4; subclasses cannot change
	/// it.
	/// </summary>
	public abstract class BaseRecruitmentPoolComponent : AbstractMapEntityComponentBlueprint {
		[SerializeField]
		private string _interactSoundKey;

		/// <summary>
		/// Subclasses that need extra static fields override this, so the sound key is only copied
		/// when they return a subclass of this data.
		/// </summary>
		public override IMapEntityComponentStaticData CreateStaticData() {
			return new BaseRecruitmentPoolComponentStaticData {SoundKey = _interactSoundKey};
		}

		public sealed override int Priority => 4;
	}


	public class BaseRecruitmentPoolComponentStaticData : IMapEntityComponentStaticData {
		public string SoundKey;
	}


	public abstract class CommonBaseRecruitmentPoolComponent<T1, T2, T3> : AbstractAdventureMapEntityComponent<T1, T2, T3>
		where T1 : class, IMapEntityComponentOverridableData
		where T2 : BaseRecruitmentPoolComponentStaticData
		where T3 : IMapEntityComponent {
		[Inject]
		private IMenuSystemManager _menuSystemManager;

		/// <summary>
		/// Returns Interact only when the entity is claimed and its owning team equals the
		/// interacting commander's TeamId. For example, team 2 visiting a pool claimed by team 2
		/// gets Interact, while team 3, or an unclaimed pool, gets Inhibit.
		/// </summary>
		public override MapEntityValidationResult CanInteract(int interactorId) {
			int owningTeanId = AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
			ICommanderState commanderState = AdventureFacade.Commanders.Get(interactorId);

			bool isMyTeam = owningTeanId == commanderState.TeamId;
			bool isClaimed = AdventureFacade.MapEntities.GetStatus(Entity.Id) == MapEntityClaimState.Claimed;

			return new MapEntityValidationResult {
				Result = isMyTeam && isClaimed
					? MapEntityValidationResult.ResultType.Interact
					: MapEntityValidationResult.ResultType.Inhibit,
				ComponentType = GetType()
			};
		}

		/// <summary>
		/// The cast requires the concrete subclass to implement IRecruitmentPoolComponent; if it
		/// does not, this throws InvalidCastException. The commander is passed as the troop
		/// receiver through TroopParentType.Commander.
		/// </summary>
		protected void Interact(int interactorId) {
			_menuSystemManager.AdventureMenusystem.PurchaseTroopToWielder(
				(IRecruitmentPoolComponent) this,
				interactorId,
				TroopParentType.Commander,
				StaticData.SoundKey
			);
		}
	}
}
