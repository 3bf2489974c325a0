/*
 * Resolves skills through the skill and pool manifests and builds the skill choices offered when a
 * commander levels up. Choices are drawn with a generator seeded from game and commander state, so
 * the same state yields the same offer. Exclusive skills, regular skills and the OneMore command
 * skill are combined in a fixed priority order, with caps taken from config. If the offer comes
 * out empty, it is rebuilt once with level intervals ignored.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Levels;
using Fennelia.GameConfig;
using Zenject;

namespace SongsOfConquest.Common.Skills
{
	public class SkillLookup : ISkillLookup
	{
		ISkillManifest _skillManifest;
		IWielderLookup _wielderLookup;
		ISkillPoolManifest _skillPoolManifest;
		IBacteriaLookup _bacteriaLookup;
		IGameConfig _config;

		[Inject]
		public SkillLookup(ISkillManifest skillManifest,
						    IWielderLookup wielderLookup,
							ISkillPoolManifest skillPoolManifest,
						    IBacteriaLookup bacteriaLookup,
							IGameConfig config)
		{
			_skillManifest = skillManifest;
			_wielderLookup = wielderLookup;
			_skillPoolManifest = skillPoolManifest;
			_bacteriaLookup = bacteriaLookup;
			_config = config;
		}

		public ISkillDefinition GetDefinition(SkillReference skillReference)
		{
			return GetDefinition( skillReference.Skill );
		}

		public ISkillDefinition GetDefinition(SkillTypes skillType)
		{
			return _skillManifest.GetDefinition( (ushort)skillType );
		}

		public SkillDetails GetDetails(SkillReference skillReference, ICommanderStats commanderStats)
		{
			var skillDefinition = GetDefinition(skillReference);
			// Each bacteria of the requested level is described using the commander's level,
			// derived from experience, as its scaling level. If the level definition is null, the
			// details list stays null.
			var details = new SkillDetails()
			{
				SkillReference = skillReference,
				NameKey = SkillReferenceUtility.GetLocalizationNameKey(skillReference),
				DescriptionKey = SkillReferenceUtility.GetLocalizationDescriptionKey(skillReference),
				BacteriaDetails = skillDefinition.GetDefinitionForLevel(skillReference.Level)?.Bacterias.Select(x => _bacteriaLookup.GetDetails(x.Type, x.Duration.Type, x.Duration.Duration, new BacteriaCasterInformation() { ScalingLevel = CommanderLevelUtility.GetLevelFromExperience(commanderStats.Experience), SpellDamagePowerPercent = commanderStats.SpellDamagePowerPercent.GetValue() }))
											   .ToList<IDetails>(),
			};

			return details;
		}

		public int GetMaxLevel(SkillTypes skill)
		{
			return _skillManifest.GetMaxLevel(skill);
		}

		public bool Exists(SkillTypes skill)
		{
			return _skillManifest.Exists(skill);
		}

		public SkillReference GetRandom(int skillRewardRandomSeed, SkillVariant skillRewardVariant)
		{
			// The same seed and the same manifest order give the same skill, and only skills of
			// the requested variant are candidates.
			var prng = new System.Random(skillRewardRandomSeed);

			var skillDefinitions = _skillManifest.All.Where(x => x.Variant == skillRewardVariant).ToList();

			return new SkillReference((SkillTypes)skillDefinitions[prng.Next(0, skillDefinitions.Count)].Id);
		}

		public IEnumerable<ISkillPoolDefinition> GetPoolsContaining(SkillTypes skillType)
		{
			return _skillPoolManifest.GetPoolsContaining(skillType);
		}

		public IEnumerable<ISkillDefinition> AllSkills => _skillManifest.All;

		public IList<SkillBacteriaDefinition> GetBacteriasForSkill(SkillReference skillRef)
		{
			// Copies the level's bacteria list so that callers can change it without touching the
			// asset data.
			return new List<SkillBacteriaDefinition>(_skillManifest.GetDefinitionForLevel(skillRef.Skill, skillRef.Level).Bacterias);
		}

		public List<SkillReference> GetChoosableSkills(ICommonTeamFacade teamFacade, ICommanderState commander, int instanceRandomSeed, bool ignoreSkillInterval = false)
		{
			// The seed mixes the instance seed, the commander id and the total of all skill
			// levels, so each gained skill level reshuffles the offer while the same state repeats
			// it.
			var prng = new System.Random(instanceRandomSeed + commander.Id + commander.Skills.Sum(skill => skill.Level));
            prng.Next();

            var result = new List<SkillReference>();
			var skillPoolType = _wielderLookup.Get( commander.Reference ).SkillPool;
			var skillPool = _skillPoolManifest.GetDefinition((ushort)skillPoolType);

			// Picks are made for the level at which the oldest unspent point was earned: level 10
			// with 3 unspent points gives 8.
			var commanderLevel = commander.GetLevel() - (commander.UnspentSkillPoints - 1);
			var teamId = commander.TeamId;

			var exclusiveObtainedSkills = commander.Skills.Count(r => skillPool.IsExclusive(r.Skill));
			var nonExclusiveObtainedSkills = commander.Skills.Count(r => !skillPool.IsExclusive(r.Skill));

			// New exclusive skills are offered only while fewer than the configured maximum
			// (default 2) are owned, and non-exclusive ones likewise against a default of 10.
			var newExclusiveSkills = ( exclusiveObtainedSkills < _config.GetValue<int>("wielders.maxNumberOfPowers", 2) ?
			  skillPool.GetAvailableNonObtainedSkills(commander.Skills, commanderLevel, true, ignoreSkillInterval, skill => teamFacade.IsBanned(teamId, skill)) :
			  new List<SkillReference>()) ;

			var newNonExclusiveSkills = ( nonExclusiveObtainedSkills < _config.GetValue<int>("wielders.maxNumberOfSkills", 10) ?
			  skillPool.GetAvailableNonObtainedSkills(commander.Skills, commanderLevel, false, ignoreSkillInterval, skill => teamFacade.IsBanned(teamId, skill)) :
			  new List<SkillReference>());
			
			// Upgradable
			var upgradableExclusiveSkills = GetUpgradeSkillPool(commander, commanderLevel, skillPool, true, ignoreSkillInterval);
			var upgradableNonExclusiveSkills = GetUpgradeSkillPool(commander, commanderLevel, skillPool, false, ignoreSkillInterval);

            // Taken before the picks below, because extraction removes entries from these lists.
            var hasExclusiveOptions = newExclusiveSkills.Count > 0 || upgradableExclusiveSkills.Count > 0;

			// The first choice prefers an upgrade of an owned exclusive skill, then a new
			// exclusive skill, then a non-exclusive upgrade, then a new non-exclusive skill.
			ExtractAndAddRandomSkillFromLists(result, prng, upgradableExclusiveSkills, newExclusiveSkills, upgradableNonExclusiveSkills ,newNonExclusiveSkills);

			// Second choice
			ExtractAndAddRandomSkillFromLists(result, prng, newExclusiveSkills, upgradableExclusiveSkills, newNonExclusiveSkills, upgradableNonExclusiveSkills);

			// With no exclusive option, a third choice is added: OneMore at level 1 if it is not
			// owned, otherwise its next level while below the maximum.
			if (!hasExclusiveOptions)
			{
				var obtainableCommandSkills = GetCommandSkillPool(commander);
				if (obtainableCommandSkills.Count > 0) result.Add(obtainableCommandSkills[0]);
			}

			// If there are no eligible options for any pool, then ignore skill interval and pick a random one
			if (result.Count == 0 && ignoreSkillInterval == false)
				return GetChoosableSkills(teamFacade, commander, instanceRandomSeed, true);

			return result;
		}

		/// <summary>
		/// Takes one random entry from the first non-empty list in the given order and stops; when
		/// every list is empty nothing is added.
		/// </summary>
		void ExtractAndAddRandomSkillFromLists(List<SkillReference> listToAddTo, System.Random rng, params List<SkillReference>[] sourceListsByPriority)
		{
			foreach (var list in sourceListsByPriority)
			{
				if (list.Count > 0)
				{
					ExtractAndAddRandomSkillFromList(listToAddTo, list, rng);
					return;
				}
			}
		}

		void ExtractAndAddRandomSkillFromList(List<SkillReference> listToAddTo, List<SkillReference> listToExtractFrom, System.Random rng)
		{
			// The picked entry is removed from its source list, so a later pick from the same list
			// cannot repeat it.
			var index = rng.Next(listToExtractFrom.Count);
			listToAddTo.Add(listToExtractFrom[index]);
			listToExtractFrom.RemoveAt(index);
		}

		/// <summary>
		/// Lists the next level of each owned skill other than OneMore that matches the exclusivity
		/// flag, that the pool allows upgrading at this level, and that is below its maximum; a
		/// level 2 skill with maximum 3 yields level 3.
		/// </summary>
		List<SkillReference> GetUpgradeSkillPool(ICommanderState commander, int currentLevel, ISkillPoolDefinition skillPool, bool exclusive, bool ignoreLevelIntervals)
		{
			var skills = new List<SkillReference>();

			for (int i = 0; i < commander.Skills.Count; i++)
			{
				var skillRef = commander.Skills[i];

				// OneMore is offered only through the command skill pool.
				if (skillRef.Skill == SkillTypes.OneMore)
					continue;

				if (skillPool.IsUpgradable( skillRef.Skill, currentLevel, ignoreLevelIntervals ) &&
				    skillPool.IsExclusive( skillRef.Skill ) == exclusive &&
				    skillRef.Level < GetMaxLevel( skillRef.Skill ))
					skills.Add(new SkillReference(skillRef.Skill, skillRef.Level + 1));

			}
			
			return skills;
		}
		
		/// <summary>
		/// Offers OneMore at level 1 when the commander lacks it, otherwise the next level of each
		/// owned OneMore entry still below its maximum. The list is empty once OneMore is maxed.
		/// </summary>
		List<SkillReference> GetCommandSkillPool(ICommanderState commander)
		{
			var skills = new List<SkillReference>();
			if (!commander.GetHasSkill( SkillTypes.OneMore ) )
			{
				skills.Add(new SkillReference(SkillTypes.OneMore));
				return skills;
			}

			for (int i = 0; i < commander.Skills.Count; i++)
			{
				if( commander.Skills[i].Skill == SkillTypes.OneMore )
				{
					var skillRef = commander.Skills[i];
					if (skillRef.Level < GetMaxLevel(skillRef.Skill))
						skills.Add(new SkillReference(skillRef.Skill, skillRef.Level + 1));
				}
			}

			return skills;
		}
	}
}
