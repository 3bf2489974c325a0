/*
 * Removes a skill from a commander together with the bacterias that skill grants. Only
 * server-created requests for an existing commander validate, so this runs only as a follow-up
 * from server code, such as the AddSkillCommand builder when a skill is upgraded. The builder
 * looks up the skill's bacteria definitions and matches each against the commander's current
 * bacterias. It queues one removal request for all matches, then emits the response whose executor
 * takes the skill out of the commander's list.
 */
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Adventure {

public class RemoveSkillCommand : global::Fennelia.Networking.ICommandContainer {
	public class Response : global::Fennelia.Networking.IDebuggableCommandResponse {
		public int CommanderId;
		public global::SongsOfConquest.Common.Skills.SkillReference Skill;
		public Response(int commanderId, global::SongsOfConquest.Common.Skills.SkillReference skill) {
			CommanderId = commanderId;
			Skill = skill;
		}

		public string GetDebugInfo() {
			return $"CommanderId: {this.CommanderId}. Skill: {this.Skill.Skill}. Level: {this.Skill.Level}.";
		}
	}

	public class Request : global::Fennelia.Networking.IDebuggableCommandRequest {
		public Request(int commanderId, global::SongsOfConquest.Common.Skills.SkillReference skill) {
			CommanderId = commanderId;
			Skill = skill;
		}

		public int CommanderId;
		public global::SongsOfConquest.Common.Skills.SkillReference Skill;
		public string GetDebugInfo() {
			return $"CommanderId: {this.CommanderId}. Skill: {this.Skill.Skill}. Level: {this.Skill.Level}.";
		}
	}

	public class RequestValidator : global::Fennelia.Networking.AbstractCommandRequestValidator<global::SongsOfConquest.Common.Adventure.RemoveSkillCommand.Request> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Gamestate.ICommonAdventureFacade _adventureFacade;
		protected override global::Fennelia.Networking.ValidationResult Validate(global::SongsOfConquest.Common.Adventure.RemoveSkillCommand.Request request, int clientID, global::Fennelia.Networking.ValidationInfo info) {
			// Requests sent by clients always fail here, whatever commander they name.
			return new global::Fennelia.Networking.ValidationResult(_adventureFacade.Commanders.Get(request.CommanderId) != null && info.isServerCreatedRequest);
		}
	}

	public class ResponseBuilder : global::Fennelia.Networking.AbstractCommandResponseBuilder<global::SongsOfConquest.Common.Adventure.RemoveSkillCommand.Request> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Skills.ISkillLookup _skillLookup;
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Gamestate.ICommonAdventureFacade _adventureFacade;
		protected override void Build(global::SongsOfConquest.Common.Adventure.RemoveSkillCommand.Request request, int clientID) {
			global::SongsOfConquest.Common.Gamestate.ICommanderState commander = _adventureFacade.Commanders.Get(request.CommanderId);
			// Definitions are looked up for the exact skill reference in the request, level
			// included.
			IList<global::SongsOfConquest.Common.Skills.SkillBacteriaDefinition> defs = _skillLookup.GetBacteriasForSkill(request.Skill);
			List<global::SongsOfConquest.Common.Adventure.Bacterias.RemoveAdventureBacteriaCommand.Mapping> maps = new List<global::SongsOfConquest.Common.Adventure.Bacterias.RemoveAdventureBacteriaCommand.Mapping>();
			foreach (SongsOfConquest.Common.Skills.SkillBacteriaDefinition def in defs) {
				// A match needs the same bacteria type, duration type and duration value; only the
				// first match per definition is mapped, so a definition with no matching bacteria
				// is skipped.
				global::SongsOfConquest.Common.Bacterias.BacteriaReference reference = commander.Bacterias.FirstOrDefault((x) => x.BacteriaType == def.Type && x.Duration.Type == def.Duration.Type && x.Duration.Duration == def.Duration.Duration);
				if (reference != null) {
					maps.Add(new SongsOfConquest.Common.Adventure.Bacterias.RemoveAdventureBacteriaCommand.Mapping {
						StateId = commander.Id,
						StateTypeName = commander.GetType().AssemblyQualifiedName,
						BacteriaReference = reference,
					});
				}
			}
			// Queued even when no mappings were found, in which case the list is empty.
			base.Add(new global::SongsOfConquest.Common.Adventure.Bacterias.RemoveAdventureBacteriaCommand.Request(maps));
			Add(new global::SongsOfConquest.Common.Adventure.RemoveSkillCommand.Response(request.CommanderId, request.Skill), global::Fennelia.Networking.Commands.ResponseProcessType.ServerHostAndClients);
		}
	}

	public class ResponseExecutor : global::Fennelia.Networking.AbstractCommandResponseExecutor<global::SongsOfConquest.Common.Adventure.RemoveSkillCommand.Response> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Common.Gamestate.ICommonAdventureFacade _adventureFacade;
		protected override void Execute(global::SongsOfConquest.Common.Adventure.RemoveSkillCommand.Response response, global::Fennelia.Networking.ExecutorInfo info) {
			global::SongsOfConquest.Common.Gamestate.ICommanderState commander = _adventureFacade.Commanders.Get(response.CommanderId);
			// Removes the entry equal to the skill the builder copied from the request.
			commander.Skills.Remove(response.Skill);
		}
	}
}

}
