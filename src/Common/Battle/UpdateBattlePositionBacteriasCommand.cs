/*
 * Keeps a living troop's position-based bacteria in step with the tile it stands on. The validator
 * needs an existing, living troop and a server-created request. The builder runs two checks:
 * spellcaster bacteria based on elevation, for troops with ranged offense, and a tower bacteria
 * based on the tile's decoration. Each check compares what the tile calls for with what the troop
 * already has. It adds an Add or Remove request only when the two differ, so running it again on
 * the same tile adds nothing.
 */
using Fennelia.Networking;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Common.Types;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
	public class UpdateBattlePositionBacteriasCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int TroopId;
			
			public Request(int troopId)
			{
				TroopId = troopId;
			}
		}
		
		
		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] private ICommonBattleFacade _battleFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				IBattleTroopState troop = _battleFacade.Troops.Get(request.TroopId);
				
				if (troop == null || !troop.GetIsAlive())
				{
					return Fail();
				}
				
				// A living troop still passes only when the server created the request.
				return new ValidationResult(info.isServerCreatedRequest);
			}
		}

		

		public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
		{
			//hard coded map decoration for tower
			private const byte TowerDecoration = 6;
			
			[Inject] private ICommonBattleFacade _battleFacade;

			protected override void BuildResponse(Request request, int clientID)
			{
				IBattleTroopState troop = _battleFacade.Troops.Get(request.TroopId);
				
				UpdateHighGroundRangeBonuses(troop);
				UpdateTowerResistanceBonuses(troop);
			}
			
			
			private void UpdateHighGroundRangeBonuses(IBattleTroopState troop)
			{
				// Returns before any removal, so a troop without ranged offense keeps any
				// elevation bacteria it already had.
				if (troop.Stats.RangedAttack.Offense.OriginalValue <= 0)
				{
					return;
				}
				
				byte elevation = _battleFacade.Level.GetElevation(troop.Position);
	
				// At most one of these three flags can be true. Elevation 0 sets all three false,
				// which removes each bacteria still present. Elevation 4 sets only tryAddOn3Plus.
				bool tryAddOn1 = troop.GetIsAlive() && elevation == 1;
				bool tryAddOn2 = troop.GetIsAlive() && elevation == 2;
				bool tryAddOn3Plus = troop.GetIsAlive() && elevation > 2;
				
				// FirstOrDefault finds only the first matching reference, so at most one of each
				// type is removed per call.
				BacteriaReference on1 = troop.Bacterias.FirstOrDefault(b => b.BacteriaType == Bacteria.BecomeSpellcasterOn1ID_566);
				BacteriaReference on2 = troop.Bacterias.FirstOrDefault(b => b.BacteriaType == Bacteria.BecomeSpellcasterOn2ID_567);
				BacteriaReference on3Plus = troop.Bacterias.FirstOrDefault(b => b.BacteriaType == Bacteria.BecomeSpellcasterOn3PlusID_729);
				
				// Adds the bacteria when it is wanted and missing, removes it when present but not
				// wanted, and does nothing when it already matches.
				if (tryAddOn1 && on1 == null)
				{
					Add(new AddBattleBacteriaCommand.Request(troop.Id, troop.GetType(), Bacteria.BecomeSpellcasterOn1ID_566, new BacteriaDuration(BacteriaDurationType.Permanent, 0)));
				}
				else if (!tryAddOn1 && on1 != null)
				{
					Add(new RemoveBattleBacteriaCommand.Request(troop.Id, troop.GetType(), on1));
				}
				
				if (tryAddOn2 && on2 == null)
				{
					Add(new AddBattleBacteriaCommand.Request(troop.Id, troop.GetType(), Bacteria.BecomeSpellcasterOn2ID_567, new BacteriaDuration(BacteriaDurationType.Permanent, 0)));
				}
				else if (!tryAddOn2 && on2 != null)
				{
					Add(new RemoveBattleBacteriaCommand.Request(troop.Id, troop.GetType(), on2));
				}
				
				if (tryAddOn3Plus && on3Plus == null)
				{
					Add(new AddBattleBacteriaCommand.Request(troop.Id, troop.GetType(), Bacteria.BecomeSpellcasterOn3PlusID_729, new BacteriaDuration(BacteriaDurationType.Permanent, 0)));
				}
				else if (!tryAddOn3Plus && on3Plus != null)
				{
					Add(new RemoveBattleBacteriaCommand.Request(troop.Id, troop.GetType(), on3Plus));
				}
			}


			private void UpdateTowerResistanceBonuses(IBattleTroopState troop)
			{
				bool isOnTower = _battleFacade.Level.GetDecoration(troop.Position) == TowerDecoration;
				BacteriaReference tower = troop.Bacterias.FirstOrDefault(b => b.BacteriaType == Constants.Bacterias.Tags.TowerAllParry);

				//Apply tower
				if (isOnTower && tower == null)
				{
					// Although the duration is EntireBattle, the branch below still removes it
					// when the troop leaves the tower tile.
					Add(new AddBattleBacteriaCommand.Request(troop.Id, troop.GetType(), Constants.Bacterias.Tags.TowerAllParry, new BacteriaDuration(BacteriaDurationType.EntireBattle, 0)));
				}
				else if (!isOnTower && tower != null)
				{
					Add(new RemoveBattleBacteriaCommand.Request(troop.Id, troop.GetType(), tower));
				}
			}
		}
	}
}
