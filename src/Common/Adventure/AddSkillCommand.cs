/*
 * Adds a skill, or a new level of a skill the commander already owns, through a validate, build
 * and execute pipeline. The validator turns down a commander that does not exist and a skill
 * already held at the same level. A new skill must also fit under its variant's cap. Unless the
 * request is forced and server-created, the commander needs an unspent point and the skill must be
 * among the currently choosable ones. When the skill is already owned, the builder queues a
 * RemoveSkillCommand for the old entry and records its list index, so the executor inserts the new
 * level in that slot; otherwise the skill is appended.
 */
using System.Linq;

namespace SongsOfConquest.Common.Adventure {

public class AddSkillCommand : global::Fennelia.Networking.ICommandContainer {
	public class Response : global::Fennelia.Networking.IDebuggableCommandResponse {
		public int CommanderId;
		public global::SongsOfConquest.Common.Skills.SkillReference Skill;
		public int SkillPositionInList;
		public int UnspentSkillPoints;

		public Response(int commanderId, global::SongsOfConquest.Common.Skills.SkillReference skill, int unspentSkillPoints, int skillPositionInList = -1) {
			CommanderId = commanderId;
			Skill = skill;
			UnspentSkillPoints = unspentSkillPoints;
			SkillPositionInList = skillPositionInList;
		}

		public string GetDebugInfo() {
			return $"CommanderId: {this.CommanderId}. Skill: {this.Skill.Skill}. Level: {this.Skill.Level}. SkillPositionInList: {this.SkillPositionInList}. UnspentSkillPoints: {this.UnspentSkillPoints}.";
		}
	}

	public class Request : global::Fennelia.Networking.IDebuggableCommandRequest {
		public Request(int commanderId, global::SongsOfConquest.Common.Skills.SkillReference skill, bool force = false) {
			CommanderId = commanderId;
			Skill = skill;
			Force = force;
		}

		public int CommanderId;
		public global::SongsOfConquest.Common.Skills.SkillReference Skill;
		public bool Force;
		public string GetDebugInfo() {
			return $"CommanderId: {this.CommanderId}. Skill: {this.Skill.Skill}. Level: {this.Skill.Level}. ForcedAddition: {this.Force}.";
		}
	}

	/// <summary>
	/// Failure codes passed to Fail; this one is also reused as the numeric cap for Class-variant
	/// skills in the validator.
	/// </summary>
	public const int NoRoomForNewSkillOfVariant = 10;
	public const int AlreadyHasSkillAtLevel = 20;

	public class RequestValidator : global::Fennelia.Networking.AbstractCommandRequestValidator<global::SongsOfConquest.Common.Adventure.AddSkillCommand.Request> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Gamestate.ICommonAdventureFacade _adventureFacade;
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Skills.ISkillLookup _skillLookup;
		protected override global::Fennelia.Networking.ValidationResult Validate(global::SongsOfConquest.Common.Adventure.AddSkillCommand.Request request, int clientID, global::Fennelia.Networking.ValidationInfo info) {
			global::SongsOfConquest.Common.Gamestate.ICommanderState commander = _adventureFacade.Commanders.Get(request.CommanderId);
			if (commander == null) {
				return Fail();
			}
			// An owned skill at a different level is an upgrade that replaces an existing slot, so
			// it skips the variant cap and fails only when the exact level is already held.
			if (commander.Skills.Any((s) => (s.Skill == request.Skill.Skill))) {
				if (commander.Skills.Any((x) => (x.Skill == request.Skill.Skill && x.Level == request.Skill.Level))) {
					return Fail(global::SongsOfConquest.Common.Adventure.AddSkillCommand.AlreadyHasSkillAtLevel);
				}
			} else {
				// Only for a skill the commander does not yet own: count owned skills of the same
				// variant and compare against the cap, e.g. two owned skills of a non-Class
				// variant give count 2 >= 2 and fail, while Class allows up to 10.
				global::SongsOfConquest.Common.Skills.SkillVariant newSkillVariant = _skillLookup.GetDefinition(request.Skill).Variant;
				int count = commander.Skills.Count((s) => (_skillLookup.GetDefinition(s).Variant == newSkillVariant));
				int countLimit = (newSkillVariant == global::SongsOfConquest.Common.Skills.SkillVariant.Class) ? global::SongsOfConquest.Common.Adventure.AddSkillCommand.NoRoomForNewSkillOfVariant : 2;
				if (count >= countLimit) {
					return Fail(global::SongsOfConquest.Common.Adventure.AddSkillCommand.NoRoomForNewSkillOfVariant);
				}
			}
			// Force bypasses the point and choosable checks only for server-created requests; the
			// level and variant checks above still apply.
			if (request.Force && info.isServerCreatedRequest) {
				return new global::Fennelia.Networking.ValidationResult(request.Force);
			}
			// Zero or negative unspent points reject a normal addition.
			if (commander.UnspentSkillPoints <= 0) {
				return Fail();
			}
			global::System.Collections.Generic.List<global::SongsOfConquest.Common.Skills.SkillReference> choosable = _skillLookup.GetChoosableSkills(_adventureFacade.Teams, commander, _adventureFacade.InstanceRandomSeed, false);
			// A null choosable list fails, and a match needs both the same skill and the same
			// level.
			return new global::Fennelia.Networking.ValidationResult(choosable != null && choosable.Any((x) => (x.Skill == request.Skill.Skill && x.Level == request.Skill.Level)));
		}
	}

	public class ResponseBuilder : global::Fennelia.Networking.AbstractCommandResponseBuilder<global::SongsOfConquest.Common.Adventure.AddSkillCommand.Request> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Skills.ISkillLookup _skillLookup;
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Gamestate.ICommonAdventureFacade _adventureFacade;
		protected override void Build(global::SongsOfConquest.Common.Adventure.AddSkillCommand.Request request, int clientID) {
			global::SongsOfConquest.Common.Gamestate.ICommanderState commander = _adventureFacade.Commanders.Get(request.CommanderId);
			// Owned-skill count taken before anything is queued; the loop finds the first owned
			// entry of the requested skill.
			int countBeforeAdd = commander.Skills.Count;
			int skillPositionInList = -1;
			for (int i = 0; (i < countBeforeAdd); i += 1) {
				if (commander.Skills[i].Skill == request.Skill.Skill) {
					// The removal request carries the currently owned entry with its old level, so
					// the executor of that command removes the old level rather than the new one.
					base.Add(new global::SongsOfConquest.Common.Adventure.RemoveSkillCommand.Request(commander.Id, commander.Skills.Single((x) => (x.Skill == request.Skill.Skill))));
					// Remembered so the new level is inserted where the old entry sat instead of
					// at the end of the list.
					skillPositionInList = i;
					break;
				}
			}
			// Each bacteria definition tied to the requested skill and level becomes its own add
			// request, with caster scaling taken from the commander's current level and spell
			// damage power.
			foreach (SongsOfConquest.Common.Skills.SkillBacteriaDefinition def in _skillLookup.GetBacteriasForSkill(request.Skill)) {
				base.Add(new global::SongsOfConquest.Common.Adventure.Bacterias.AddAdventureBacteriaCommand.Request(
					commander.Id, commander.GetType(), def.Type, def.Duration, new global::SongsOfConquest.Common.Bacterias.BacteriaCasterInformation {
						ScalingLevel = commander.Level,
						SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue(),
					}
				));
			}
			// A forced addition costs no point: with 3 unspent, the response carries 3 when forced
			// and 2 otherwise.
			int unspentSkillPoints = (request.Force ? commander.UnspentSkillPoints : (commander.UnspentSkillPoints - 1));
			global::SongsOfConquest.Common.Adventure.AddSkillCommand.Response response = new global::SongsOfConquest.Common.Adventure.AddSkillCommand.Response(
				request.CommanderId, request.Skill, unspentSkillPoints, skillPositionInList
			);
			Add(response, global::Fennelia.Networking.Commands.ResponseProcessType.ServerHostAndClients);
		}
	}

	public class ResponseExecutor : global::Fennelia.Networking.AbstractCommandResponseExecutor<global::SongsOfConquest.Common.Adventure.AddSkillCommand.Response> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Gamestate.ICommonAdventureFacade _adventureFacade;
		protected override void Execute(global::SongsOfConquest.Common.Adventure.AddSkillCommand.Response response, global::Fennelia.Networking.ExecutorInfo info) {
			global::SongsOfConquest.Common.Gamestate.ICommanderState commander = _adventureFacade.Commanders.Get(response.CommanderId);
			// A non-negative index marks an upgrade of a skill the builder found, while -1 means a
			// new skill appended at the end.
			if (response.SkillPositionInList >= 0) {
				commander.Skills.Insert(response.SkillPositionInList, response.Skill);
			} else {
				commander.Skills.Add(response.Skill);
			}
			// The point count is assigned from the builder's computed value, not decremented here.
			commander.UnspentSkillPoints = response.UnspentSkillPoints;
			// Logs the gain in the statistics of the commander's team for the current round, with
			// the commander's level and birth number at the time of gain.
			_adventureFacade.Teams.Get(commander.TeamId).Statistics.GetRoundData(_adventureFacade.Teams.CurrentRound).WielderSkillGains.Add(new global::SongsOfConquest.Common.WielderSkillGain(commander.Reference, commander.Level, commander.BirthNumber, response.Skill));
		}
	}
}

}
