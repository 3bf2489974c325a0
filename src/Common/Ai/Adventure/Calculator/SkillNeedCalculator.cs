/*
 * Scores how much an AI-controlled commander should want one particular skill and writes the
 * result to NeedScore as an AiUtilityScore. A pooled instance gets its services once through the
 * constructor, then Reinitialize sets the commander and skill for each evaluation before Calculate
 * runs. Calculate first lets the commander's bacterias force a high tiered "must pick" score,
 * except for Mule commanders. Otherwise it dispatches on the skill type to a rule built from role
 * checks (fighter, magician, producer), essence affinities, troop slot fill, troop composition and
 * team troop income. Shared helpers read troops, teams and unit stats from the adventure facade
 * and the faction lookup.
 */
using System.Linq;
using System.Collections.Generic;
using Fennelia.UtilityAI;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using Fennelia.Utilities;
using SongsOfConquest.Common.Skills;
using Unity.Mathematics;
using UnityEngine;
using Type = Fennelia.Utilities.Curves.Type;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
	public class SkillNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, SkillReference>
	{
		/// <summary>
		/// Long-lived services set once in the constructor; every scoring rule reads game state
		/// through these rather than through the commander alone.
		/// </summary>
		private ICommonAdventureFacade _adventureFacade;
		private IFactionLookup _factionLookup;
		private AdventureDecisionInput _decisionInput;
		
		/// <summary>
		/// Per-evaluation inputs set by Reinitialize; Calculate dereferences _commander directly,
		/// so Reinitialize must run before each Calculate.
		/// </summary>
		private ICommanderState _commander;
		private SkillReference _skill;

		public override int InitialPoolCount => 1;

		/// <summary>
		/// Keyed by commander level (1 to 12). min is the troop slot count below which Command
		/// always gets the top score, and max is the slot count at which Command drops to
		/// AlmostNever; counts in between are scored by how full the slots are.
		/// </summary>
		private readonly Dictionary<int, MinMax> DefaultCommandMinMaxes = new()
		{
			{1, new MinMax(3, 3)},
			{2, new MinMax(3, 4)},
			{3, new MinMax(3, 4)},
			{4, new MinMax(4, 5)},
			{5, new MinMax(4, 5)},
			{6, new MinMax(4, 6)},
			{7, new MinMax(4, 6)},
			{8, new MinMax(4, 7)},
			{9, new MinMax(5, 7)},
			{10, new MinMax(5, 8)},
			{11, new MinMax(5, 8)},
			{12, new MinMax(6, 9)}
		};

		public SkillNeedCalculator(ICommonAdventureFacade adventureFacade, IFactionLookup factionLookup,
			AdventureDecisionInput decisionInput)
		{
			_adventureFacade = adventureFacade;
			_factionLookup = factionLookup;
			_decisionInput = decisionInput;
		}

		/// <summary>
		/// Reuses the pooled instance for a new commander and skill without allocating; the
		/// previous pair is simply overwritten.
		/// </summary>
		public void Reinitialize(ICommanderState commander, SkillReference skill)
		{
			_commander = commander;
			_skill = skill;
		}

		public override void Calculate()
		{
			// A missing role is only logged, and scoring continues: with AiRole.None the commander
			// is neither fighter nor producer, so most role-based rules return their low fallback.
			if (_commander.Ai.Role.SelectedRole == AiRole.None)
			{
				UnityEngine.Debug.LogError($"Trying to select a skill for a commander (Id: {_commander.Id}) that has not gotten a role");
			}
			
			NeedScore = GetSkillScore(_commander, _skill);
		}

		private AiUtilityScore GetSkillScore(ICommanderState commander, SkillReference skill)
		{
			// Mule commanders skip the bacteria-driven must-pick scores entirely and are scored
			// only by the per-skill rules below.
			if (commander.Ai.Role.SelectedRole != AiRole.Mule)
			{
				if (TryGetMustPickScore(commander, skill, out AiUtilityScore mustPickScore))
				{
					return mustPickScore;
				}
			}
			
			// Several skills share a helper (for example the production skills all use
			// DefaultProductionScore, and many combat skills end in DefaultFightingScore), so
			// changing one helper changes every skill routed to it.
			switch (skill.Skill)
			{
				case SkillTypes.AdvancedArcaneMagic:
					return EssenceScore(commander, EssenceType.Arcana);
				case SkillTypes.AdvancedChaosMagic:
					return EssenceScore(commander, EssenceType.Chaos);
				case SkillTypes.AdvancedCreationMagic:
					return EssenceScore(commander, EssenceType.Creation);
				case SkillTypes.AdvancedDestructionMagic:
					return EssenceScore(commander, EssenceType.Destruction);
				case SkillTypes.AdvancedOrderMagic:
					return EssenceScore(commander, EssenceType.Order);
				case SkillTypes.Channeling:
					return ChannelingScore(commander, skill);
				case SkillTypes.ArcaneMagic:
					return DefaultMagicScore(commander, skill);
				case SkillTypes.Port:
					return DefaultMagicScore(commander, skill);
				case SkillTypes.Command:
					return CommandScore(commander, skill);
				case SkillTypes.Guard:
					return GuardScore(commander, skill);
				case SkillTypes.Melee:
					return MeleeScore(commander, skill);
				case SkillTypes.Archery:
					return ArcheryScore(commander, skill);
				case SkillTypes.HandToHand:
					return HandToHandScore(commander, skill);
				case SkillTypes.Cunning:
					return CunningScore(commander, skill);
				case SkillTypes.Prepared:
					return PreparedScore(commander, skill);
				case SkillTypes.Fighting:
					return DefaultFightingScore(commander, skill);
				case SkillTypes.MagicResistance:
					return MagicResistanceScore(commander, skill);
				case SkillTypes.Craft:
					return DefaultProductionScore(commander, skill);
				case SkillTypes.Refine:
					return DefaultProductionScore(commander, skill);
				case SkillTypes.Heal:
					return DefaultProductionScore(commander, skill);
				case SkillTypes.Food:
					return DefaultProductionScore(commander, skill);
				case SkillTypes.Metal:
					return DefaultProductionScore(commander, skill);
				case SkillTypes.Empowering:
					return DefaultProductionScore(commander, skill);
				case SkillTypes.March:
					return MarchScore(commander, skill);
				case SkillTypes.Scouting:
					return ScoutingScore(commander, skill);
				case SkillTypes.Trade:
					return NotImplemented(commander, skill);
				case SkillTypes.Plunder:
					return NotImplemented(commander, skill);
				case SkillTypes.Raider:
					return RaiderScore(commander, skill);
				case SkillTypes.Quickstep:
					return NotImplemented(commander, skill);
				case SkillTypes.Attuned:
					return AttunedScore(commander, skill);
				case SkillTypes.Brutal:
					return BrutalScore(commander, skill);
				case SkillTypes.Levy:
					return LevyScore(commander, skill);
				case SkillTypes.Fast:
					return FastScore(commander, skill);
				case SkillTypes.PowerRange:
					return PowerRangeScore(commander, skill);
				case SkillTypes.PowerShielded:
					return PowerShieldedScore(commander, skill);
				case SkillTypes.Rigor:
					return RigorScore(commander, skill);
				case SkillTypes.SpeedOfWinds:
					return SpeedOfWindsScore(commander, skill);
				default:
					// Any skill type without a case is logged and given the IfNothingElse
					// fallback.
					return NotImplementedAndLog(commander, skill);
			}
		}

		/// <summary>
		/// Checks are ordered from strongest affinity to weakest, and the first match wins.
		/// Example: a non-magician whose primaries are {Chaos} asked about Arcana fails the first
		/// two checks, and since it has primaries and is not a magician it gets IfNothingElse
		/// before team troop income is even considered.
		/// </summary>
		private AiUtilityScore EssenceScore(ICommanderState commander, EssenceType type)
		{
			AiCommanderExtensions.CalculatePrimaryAndSecondaryEssenceTypes(commander, out _, out var primaryTypes, out var secondaryTypes);

			if (primaryTypes.Contains(type))
			{
				return AiUtilityScore.Sometimes;
			}
			
			if (IsMagician(commander) && secondaryTypes.Contains(type))
			{
				return AiUtilityScore.Rarely;
			}
			
			// A commander already committed to other primary essences stops here unless it is a
			// magician with no secondaries, who falls through to the team-based checks.
			if (primaryTypes.Any())
			{
				if (!IsMagician(commander) || secondaryTypes.Any())
				{
					return AiUtilityScore.IfNothingElse;
				}
			}
			
			// Actual troop income is checked before the faction's full recruit list, so a team
			// already producing troops with this essence scores above one that merely could.
			if (DoesTeamGenerateTroopsGivingTheEssence(commander, type))
			{
				return AiUtilityScore.VeryRarely;
			}

			if (CanTeamGenerateTroopsGivingTheEssence(commander, type))
			{
				return AiUtilityScore.AlmostNever;
			}
			
			// Reached when neither the commander nor the team has any link to this essence.
			return AiUtilityScore.IfNothingElse;
		}

		private AiUtilityScore ChannelingScore(ICommanderState commander, SkillReference skill)
		{
			if (IsMagician(commander))
			{
				AiCommanderExtensions.CalculatePrimaryAndSecondaryEssenceTypes(commander, out _, out var primaryTypes, out var secondaryTypes);

				// Rarely if any primary or secondary essence is something other than Order; a
				// magician whose essences are all Order, or who has none, gets VeryRarely.
				if (primaryTypes.Any(p => p != EssenceType.Order) || secondaryTypes.Any(p => p != EssenceType.Order))
				{
					return AiUtilityScore.Rarely;
				}

				return AiUtilityScore.VeryRarely;
			}
			
			return AiUtilityScore.IfNothingElse;
		}

		private AiUtilityScore DefaultMagicScore(ICommanderState commander, SkillReference skill)
		{
			
			if (!IsMagician(commander))
			{
				return AiUtilityScore.AlmostNever;
			}

			return AiUtilityScore.Rarely;

		}

		/// <summary>
		/// Example: a level 5 commander uses MinMax(4, 5). With 3 slots it returns Always; with 5
		/// or more, AlmostNever; with 4 slots and 3 troops the fill ratio 0.75 is clamped into the
		/// range from Rarely to just under Sometimes.
		/// </summary>
		private AiUtilityScore CommandScore(ICommanderState commander, SkillReference skill)
		{
			int numTroopSlots = commander.GetNumTroopSlots();
			MinMax minMax = GetCommandMinMax(commander);
			
			if (numTroopSlots < minMax.min)
			{
				return AiUtilityScore.Always;
			}
			
			if (numTroopSlots >= minMax.max)
			{
				return AiUtilityScore.AlmostNever;
			}
			
			// Every min in the table is at least 3, so numTroopSlots here is always at least 3 and
			// the division cannot be by zero.
			return AiUtilityScore.Clamped(
				_adventureFacade.Troops.GetForCommander(commander.Id).Count() / (float) numTroopSlots,
				AiUtilityScore.Rarely, AiUtilityScore.Sometimes - 0.01f);
		}

		/// <summary>
		/// Levels with no entry, such as 0 or anything above 12, log a message and fall back to the
		/// level 12 entry.
		/// </summary>
		private MinMax GetCommandMinMax(ICommanderState commander)
		{
			if (DefaultCommandMinMaxes.TryGetValue(commander.Level, out var minMax))
			{
				return minMax;
			}
			UnityEngine.Debug.Log($"Could not find defined command min max for level {commander.Level}. Defaulting to highest defined");
			return DefaultCommandMinMaxes[12];
		}

		private AiUtilityScore GuardScore(ICommanderState commander, SkillReference skill)
		{
			return DefaultFightingScore(commander, skill);
		}

		/// <summary>
		/// Melee and Archery exclude each other: once the commander owns Archery, Melee drops to
		/// IfNothingElse.
		/// </summary>
		private AiUtilityScore MeleeScore(ICommanderState commander, SkillReference skill)
		{
			if (commander.Skills.Any(s => s.Skill == SkillTypes.Archery))
			{
				return AiUtilityScore.IfNothingElse;
			}
			
			return DefaultFightingScore(commander, skill);
		}

		/// <summary>
		/// For fighters the score grows by 0.05 per ranged troop under the commander, plus 0.2 if
		/// the team's troop income includes a ranged unit, and is clamped between VeryRarely and
		/// Rarely.
		/// </summary>
		private AiUtilityScore ArcheryScore(ICommanderState commander, SkillReference skill)
		{
			if (commander.Skills.Any(s => s.Skill == SkillTypes.Melee))
			{
				return AiUtilityScore.IfNothingElse;
			}

			if (IsFighter(commander))
			{
				int numRanged = 0;
				foreach (var troop in _adventureFacade.Troops.GetForCommander(commander.Id))
				{
					if (troop.GetIsRanged())
					{
						numRanged++;
					}
				}

				bool hasRangedBonus = IsGeneratingArchersAsIncome(commander);
				float bonus = 0.05f * numRanged + (hasRangedBonus ? 0.2f : 0);
				float baseScore = AiUtilityScore.VeryRarely;
				
				// Example: a fighter with one ranged troop and no ranged income gets VeryRarely +
				// 0.05 as a ranged specialist, but a non-specialist's 0.05 penalty cancels it and
				// the result clamps to VeryRarely.
				if (!IsRangedSpecialist(commander))
				{
					baseScore -= 0.05f;
				}

				return AiUtilityScore.Clamped(baseScore + bonus, AiUtilityScore.VeryRarely, AiUtilityScore.Rarely);
			}
			
			return AiUtilityScore.AlmostNever;
		}

		/// <summary>
		/// Mirrors ArcheryScore for melee troops and melee income, without the exclusion check
		/// against an owned Archery skill.
		/// </summary>
		private AiUtilityScore HandToHandScore(ICommanderState commander, SkillReference skill)
		{
			if (IsFighter(commander))
			{
				int numMelee = 0;
				foreach (var troop in _adventureFacade.Troops.GetForCommander(commander.Id))
				{
					if (troop.GetIsMelee())
					{
						numMelee++;
					}
				}
				
				bool hasMeleeBonus = IsGeneratingMeleeAsIncome(commander);
				float bonus = 0.05f * numMelee + (hasMeleeBonus ? 0.2f : 0);
				float baseScore = AiUtilityScore.VeryRarely;
				
				if (!IsMeleeSpecialist(commander))
				{
					baseScore -= 0.05f;
				}

				return AiUtilityScore.Clamped(baseScore + bonus, AiUtilityScore.VeryRarely, AiUtilityScore.Rarely);
			}
			return AiUtilityScore.AlmostNever;
		}

		private AiUtilityScore CunningScore(ICommanderState commander, SkillReference skill)
		{
			return DefaultFightingScore(commander, skill);
		}

		/// <summary>
		/// Scores by the share of enemy teams that play the commander's own faction, mapped through
		/// an exponential curve into the range 0.5 to 0.9.
		/// </summary>
		private AiUtilityScore PreparedScore(ICommanderState commander, SkillReference skill)
		{
			var thisTeam = _adventureFacade.Teams.Get(commander.TeamId);
			
			int numEnemyTeams = 0;
			foreach (var team in _adventureFacade.Teams.All)
			{
				if (_decisionInput.AreEnemyTeams(thisTeam, team))
				{
					numEnemyTeams++;
				}
			}

			// With no enemy teams the skill gets AlmostNever, which also keeps the division below
			// from dividing by zero.
			if (numEnemyTeams == 0)
			{
				return AiUtilityScore.AlmostNever;
			}

			int numSameEnemyFactions = 0;
			foreach (var team in _adventureFacade.Teams.All)
			{
				if (_decisionInput.AreEnemyTeams(thisTeam, team))
				{
					if (team.FactionIndex == thisTeam.FactionIndex)
					{
						numSameEnemyFactions++;
					}
				}
			}
			
			// Example: 4 enemy teams, 1 of them with the same faction index as this team, gives
			// 0.25 as the curve input.
			var percentEnemiesSameFaction = numSameEnemyFactions / (float) numEnemyTeams;
			return new AiUtilityScore(CalculateScoreRange(0.5f, 0.9f,
				percentEnemiesSameFaction, Type.Exponential));
		}

		private AiUtilityScore MagicResistanceScore(ICommanderState commander, SkillReference skill)
		{
			return DefaultFightingScore(commander, skill);
		}

		private AiUtilityScore DefaultFightingScore(ICommanderState commander, SkillReference skill)
		{
			if (!IsFighter(commander))
			{
				return AiUtilityScore.AlmostNever;
			}

			return AiUtilityScore.Rarely;
		}

		/// <summary>
		/// Producer here means the Mule role only; other roles get IfNothingElse rather than a
		/// lower score.
		/// </summary>
		private AiUtilityScore DefaultProductionScore(ICommanderState commander, SkillReference skill)
		{
			if (!IsProducer(commander))
			{
				return AiUtilityScore.IfNothingElse;
			}

			return AiUtilityScore.Rarely;
		}

		/// <summary>
		/// Only Mule commanders want March; every other role, including AiRole.None, gets
		/// AlmostNever.
		/// </summary>
		private AiUtilityScore MarchScore(ICommanderState commander, SkillReference skill)
		{
			if (commander.Ai.Role.SelectedRole != AiRole.Mule)
			{
				return AiUtilityScore.AlmostNever;
			}

			return AiUtilityScore.Rarely;
		}

		private AiUtilityScore ScoutingScore(ICommanderState commander, SkillReference skill)
		{
			return AiUtilityScore.IfNothingElse;
		}
		
		private AiUtilityScore RaiderScore(ICommanderState commander, SkillReference skill)
		{
			return AiUtilityScore.IfNothingElse;
		}

		private AiUtilityScore LevyScore(ICommanderState commander, SkillReference skill)
		{
			return DefaultProductionScore(commander, skill);
		}

		private AiUtilityScore BrutalScore(ICommanderState commander, SkillReference skill)
		{
			return DefaultFightingScore(commander, skill);
		}

		private AiUtilityScore RigorScore(ICommanderState commander, SkillReference skill)
		{
			return DefaultFightingScore(commander, skill);
		}

		private AiUtilityScore SpeedOfWindsScore(ICommanderState commander, SkillReference skill)
		{
			return DefaultFightingScore(commander, skill);
		}

		private AiUtilityScore FastScore(ICommanderState commander, SkillReference skill)
		{
			return DefaultFightingScore(commander, skill);
		}

		private AiUtilityScore AttunedScore(ICommanderState commander, SkillReference skill)
		{
			if (!IsMagician(commander))
			{
				return AiUtilityScore.AlmostNever;
			}

			return AiUtilityScore.Rarely;
		}

		/// <summary>
		/// Melee is checked first, so a commander owning both Melee and Archery gets IfNothingElse;
		/// Archery alone raises this skill to Sometimes.
		/// </summary>
		private AiUtilityScore PowerRangeScore(ICommanderState commander, SkillReference skill)
		{
			if (commander.Skills.Any(s => s.Skill == SkillTypes.Melee))
			{
				return AiUtilityScore.IfNothingElse;
			}

			if (commander.Skills.Any(s => s.Skill == SkillTypes.Archery))
			{
				return AiUtilityScore.Sometimes;
			}

			return DefaultFightingScore(commander, skill);
		}

		private AiUtilityScore PowerShieldedScore(ICommanderState commander, SkillReference skill)
		{
			return DefaultFightingScore(commander, skill);
		}

		private AiUtilityScore NotImplemented(ICommanderState commander, SkillReference skill)
		{
			return AiUtilityScore.IfNothingElse;
		}

		private AiUtilityScore NotImplementedAndLog(ICommanderState commander, SkillReference skill)
		{
			UnityEngine.Debug.Log($"Missing AI implementation for scoring {skill.Skill}");
			return NotImplemented(commander, skill);
		}

		/// <summary>
		/// Curves.Evaluate reshapes time with the chosen curve, then math.lerp maps the result
		/// linearly between start and end, so a curve value of 0 gives start and 1 gives end.
		/// </summary>
		private float CalculateScoreRange(float start, float end, float time, Type curve = Type.Linear)
		{
			return math.lerp(start, end, Curves.Evaluate(time, curve));
		}

		/// <summary>
		/// Looks at everything the team's faction can buy, not what the team actually produces;
		/// that distinction separates AlmostNever from VeryRarely in EssenceScore.
		/// </summary>
		private bool CanTeamGenerateTroopsGivingTheEssence(ICommanderState commander, EssenceType type)
		{
			// This iterates the units the team's faction can recruit and reports whether any of them
			// carries the essence.
			foreach (var tr in _factionLookup.GetPurchasableUnitsAsReferences(_adventureFacade.Teams.Get(commander.TeamId).FactionIndex))
			{
				if (_factionLookup.GetUnit(tr).Stats.Essences.GetValue(type) > 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the team's troop income, not the troops the commander currently leads, and stops at
		/// the first unit whose stats carry any of the essence.
		/// </summary>
		private bool DoesTeamGenerateTroopsGivingTheEssence(ICommanderState commander, EssenceType type)
		{
			foreach (var tr in _adventureFacade.Teams.GetTroopIncome(commander.TeamId))
			{
				if (_factionLookup.GetUnit(tr).Stats.Essences.GetValue(type) > 0)
				{
					return true;
				}
			}
			return false;
		}

		private bool HasTroopsGivingTheEssence(ICommanderState commander, EssenceType type)
		{
			foreach (var troopState in _adventureFacade.Troops.GetForCommander(commander.Id))
			{
				if (_factionLookup.GetUnit(troopState.Reference).Stats.Essences.GetValue(type) > 0)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsGeneratingMeleeAsIncome(ICommanderState commander)
		{
			foreach (var tr in _adventureFacade.Teams.GetTroopIncome(commander.TeamId))
			{
				if (_factionLookup.GetUnit(tr).IsMelee())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true as soon as any unit in the team's troop income is ranged; an empty income
		/// gives false.
		/// </summary>
		private bool IsGeneratingArchersAsIncome(ICommanderState commander)
		{
			bool result = false;
			foreach (var tr in _adventureFacade.Teams.GetTroopIncome(commander.TeamId))
			{
				if (_factionLookup.GetUnit(tr).IsRanged())
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// True if any troop specialization is Archer or Ballista.
		/// </summary>
		private bool IsRangedSpecialist(ICommanderState commander)
		{
			foreach (var specialization in _decisionInput.CommanderSpecialization.GetTroopSpecializations(commander))
			{
				if (specialization.BacteriaType == BacteriaTypes.Archer || specialization.BacteriaType == BacteriaTypes.Ballista)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True unless some troop specialization is Archer or Ballista, so a commander with no
		/// troop specializations counts as a melee specialist and not a ranged one.
		/// </summary>
		private bool IsMeleeSpecialist(ICommanderState commander)
		{
			foreach (var specialization in _decisionInput.CommanderSpecialization.GetTroopSpecializations(commander))
			{
				if (specialization.BacteriaType == BacteriaTypes.Archer || specialization.BacteriaType == BacteriaTypes.Ballista)
				{
					return false;
				}
			}

			return true;
		}

		private bool IsProducer(ICommanderState commander)
		{
			return commander.Ai.Role.SelectedRole == AiRole.Mule;
		}

		/// <summary>
		/// Fighter means the MainCommander or Warrior role; Mule and None are not fighters.
		/// </summary>
		private bool IsFighter(ICommanderState commander)
		{
			var role = commander.Ai.Role.SelectedRole;
			return role is AiRole.MainCommander or AiRole.Warrior;
		}
		
		/// <summary>
		/// Either a magic specialization or at least two essences with a value of 1 or more
		/// qualifies. Example: possible essences of Arcana 2, Chaos 1 and Order 0 give a count of
		/// 2, so the commander is a magician.
		/// </summary>
		private bool IsMagician(ICommanderState commander)
		{
			if (_decisionInput.CommanderSpecialization.HasSpecializationInMagic(commander))
			{
				return true;
			}

			AiCommanderExtensions.CalculatePrimaryAndSecondaryEssenceTypes(commander, out var possibleEssences, out _, out _);
			if (possibleEssences.Count(kvp => kvp.Value >= 1) >= 2)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Every bacteria is examined and a match overwrites any earlier one, so with several
		/// matching bacterias the last one in iteration order decides the score, whichever tier it
		/// is. Returns true only when some bacteria matched, with score left at Discard otherwise.
		/// </summary>
		private bool TryGetMustPickScore(ICommanderState commander, SkillReference skill, out AiUtilityScore score)
		{
			score = AiUtilityScore.Discard;
			
			foreach (var bacteria in commander.Bacterias)
			{
				switch (bacteria.BacteriaType)
				{
					case BacteriaTypes.AirMagician:
						switch (skill.Skill)
						{
							case SkillTypes.AdvancedArcaneMagic:
								score = GetTier1Score(skill);
								break;
							case SkillTypes.Channeling:
								score = GetTier2Score(skill);
								break;
						}
						break;
					case BacteriaTypes.EarthMagician:
						switch (skill.Skill)
						{
							case SkillTypes.AdvancedChaosMagic:
								score = GetTier1Score(skill);
								break;
							case SkillTypes.Channeling:
								score = GetTier2Score(skill);
								break;
						}
						break;
					case BacteriaTypes.FireMagician:
						if (skill.Skill == SkillTypes.AdvancedCreationMagic)
						{
							score = GetTier1Score(skill);
						}

						break;
					case BacteriaTypes.WaterMagician:
						switch (skill.Skill)
						{
							case SkillTypes.AdvancedDestructionMagic:
								score = GetTier1Score(skill);
								break;
							case SkillTypes.Channeling:
								score = GetTier2Score(skill);
								break;
						}

						break;
					case BacteriaTypes.WaterDirect:
						if (skill.Skill == SkillTypes.AdvancedDestructionMagic)
						{
							score = GetTier1Score(skill);
						}

						break;
					case BacteriaTypes.Warlock:
						switch (skill.Skill)
						{
							case SkillTypes.AdvancedChaosMagic:
							case SkillTypes.AdvancedCreationMagic:
							case SkillTypes.AdvancedDestructionMagic:
								score = GetTier1Score(skill);
								break;
							case SkillTypes.Attuned:
							case SkillTypes.ArcaneMagic:
								score = GetTier2Score(skill);
								break;
							case SkillTypes.Channeling:
							case SkillTypes.PowerShielded:
								score = GetTier3Score(skill);
								break;
						}

						break;
					case BacteriaTypes.LightDirect:
						if (skill.Skill == SkillTypes.AdvancedChaosMagic)
						{
							score = GetTier3Score(skill);
						}

						break;
					case BacteriaTypes.Archer:
						if (skill.Skill == SkillTypes.Archery)
						{
							score = GetTier1Score(skill);
						}

						break;
					case BacteriaTypes.Djinn:
						if (skill.Skill == SkillTypes.HandToHand)
						{
							score = GetTier1Score(skill);
						}

						break;
					case BacteriaTypes.Ballista:
						switch (skill.Skill)
						{
							case SkillTypes.Archery:
								score = GetTier1Score(skill);
								break;
							case SkillTypes.HandToHand:
								score = GetTier3Score(skill);
								break;
						}

						break;
					case BacteriaTypes.Infantry:
						switch (skill.Skill)
						{
							case SkillTypes.Melee:
								score = GetTier1Score(skill);
								break;
							case SkillTypes.Guard:
							case SkillTypes.Fighting:
								score = GetTier3Score(skill);
								break;
						}

						break;
					case BacteriaTypes.DarkDirect:
						if (skill.Skill == SkillTypes.AdvancedOrderMagic)
						{
							score = GetTier1Score(skill);
						}

						break;
					case BacteriaTypes.Rider:
						switch (skill.Skill)
						{
							case SkillTypes.Melee:
							case SkillTypes.Fast:
								score = GetTier1Score(skill);
								break;
							case SkillTypes.SpeedOfWinds:
							case SkillTypes.PowerShielded:
								score = GetTier2Score(skill);
								break;
							case SkillTypes.Guard:
							case SkillTypes.Fighting:
								score = GetTier3Score(skill);
								break;
						}

						break;
					case BacteriaTypes.RoyalHeavyInfantry:
						switch (skill.Skill)
						{
							case SkillTypes.AdvancedDestructionMagic:
								score = GetTier3Score(skill);
								break;
							case SkillTypes.Melee:
								score = GetTier2Score(skill);
								break;
						}

						break;
					case BacteriaTypes.Dragon:
						switch (skill.Skill)
						{
							case SkillTypes.AdvancedArcaneMagic:
							case SkillTypes.AdvancedDestructionMagic:
								score = GetTier3Score(skill);
								break;
						}

						break;
					case BacteriaTypes.Berserker:
						switch (skill.Skill)
						{
							case SkillTypes.AdvancedDestructionMagic:
							case SkillTypes.Brutal:
								score = GetTier1Score(skill);
								break;
							case SkillTypes.HandToHand:
							case SkillTypes.AdvancedArcaneMagic:
								score = GetTier2Score(skill);
								break;
							case SkillTypes.Attuned:
							case SkillTypes.Rigor:
								score = GetTier3Score(skill);
								break;
						}

						break;
					case BacteriaTypes.Scout:
						switch (skill.Skill)
						{
							case SkillTypes.Fast:
							case SkillTypes.SpeedOfWinds:
								score = GetTier2Score(skill);
								break;
							case SkillTypes.PowerShielded:
								score = GetTier1Score(skill);
								break;
						}

						break;
					case BacteriaTypes.RoyalKnight:
						switch (skill.Skill)
						{
							case SkillTypes.AdvancedChaosMagic:
								score = GetTier3Score(skill);
								break;
							case SkillTypes.Melee:
								score = GetTier2Score(skill);
								break;
						}

						break;
					case BacteriaTypes.TraitLevy:
						switch (skill.Skill)
						{
							case SkillTypes.Levy:
								score = GetTier1Score(skill);
								break;
						}

						break;
				}
			}

			return score != AiUtilityScore.Discard;
		}

		/// <summary>
		/// Tier 1 gives AlmostAlways for a skill's first level; any other level gets 0.01 below
		/// VeryOften, the value tier 2 gives at level 1.
		/// </summary>
		private AiUtilityScore GetTier1Score(SkillReference skill)
		{
			if (skill.Level == 1)
			{
				return AiUtilityScore.AlmostAlways;
			}

			return AiUtilityScore.VeryOften - 0.01f;
		}

		/// <summary>
		/// Tier 2 gives VeryOften at level 1 and otherwise 0.01 below Often, the value tier 3 gives
		/// at level 1.
		/// </summary>
		private AiUtilityScore GetTier2Score(SkillReference skill)
		{
			if (skill.Level == 1)
			{
				return AiUtilityScore.VeryOften;
			}

			return AiUtilityScore.Often - 0.01f;
		}

		/// <summary>
		/// Tier 3 gives Often at level 1 and otherwise 0.02 below it, placing it under a
		/// later-level tier 2 skill, which sits 0.01 below Often.
		/// </summary>
		private AiUtilityScore GetTier3Score(SkillReference skill)
		{
			if (skill.Level == 1)
			{
				return AiUtilityScore.Often;
			}

			return AiUtilityScore.Often - 0.02f;
		}
	}
}
