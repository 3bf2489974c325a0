/*
 * Answers client questions about battle spells: the cached list of spell definitions, spell
 * details, and whether the highest tier a commander can use casts instantly. It also gives that
 * tier's target count and a damage preview against a troop. The preview sums damage and kill
 * counts from the bacterias of a summoned entity and of the tier itself. Bacteria values are
 * scaled by the caster's level and spell damage power, and the plain damage is then run through
 * BattleCalculator for the target troop.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;

namespace SongsOfConquest.Client.Battle.Facade
{
	
	//==================================================================================================================
	public class ClientBattleSpellFacade : IClientBattleSpellFacade
	{
		//--------------------------------------------------------------------------------------------------------------
		private ISpellsLookup _spellsLookup;
		private IBacteriaLookup _bacteriaLookup;
		private IMapEntityManifestRetriever _mapEntityManifestRetriever;
		/// <summary>
		/// Filled on the first GetAll call and returned unchanged by every later call.
		/// </summary>
		private List<ISpellDefinition> _allSpells;
		
		//--------------------------------------------------------------------------------------------------------------
		public ClientBattleSpellFacade(ISpellsLookup spellsLookup, IBacteriaLookup bacteriaLookup, IMapEntityManifestRetriever mapEntityManifestRetriever)
		{
			if (spellsLookup == null) { throw new ArgumentNullException("spellsLookup"); }
			
			_spellsLookup = spellsLookup;
			_bacteriaLookup = bacteriaLookup;
			_mapEntityManifestRetriever = mapEntityManifestRetriever;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public List<ISpellDefinition> GetAll()
		{
			return _allSpells ?? (_allSpells = this._spellsLookup.GetAllSpellDefinitions());
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public IDetails GetDetails(ISpellDefinition spell, ICommanderState battleCommander)
		{
			// Spell ids are cast straight to SpellTypes, so a definition's Id has to match a
			// SpellTypes value.
			return this._spellsLookup.GetDetails((SpellTypes)spell.Id, battleCommander);
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public bool IsCastedInstantly(ISpellDefinition spell, ICommanderState castingCommander)
		{
			SpellTier highestAvailableTier = spell.GetHighestAvailableTier(castingCommander);
			return highestAvailableTier != null && highestAvailableTier.IsCastedInstantly();
		}
		
		// --------------------------------------------------------------------------------------------------------------
		public int SpellTargetCount(ISpellDefinition spell, ICommanderState castingCommander)
		{
			// Instant spells, and spells with no available tier, report 0 targets.
			SpellTier highestAvailableTier = spell.GetHighestAvailableTier(castingCommander);
			// For example, an available non-instant tier with 3 targets returns 3.
			return highestAvailableTier == null || IsCastedInstantly(spell, castingCommander) ? 0 : highestAvailableTier.AmountOfTargets;
		}

		public SpellPreview GetSpellPreview(ISpellDefinition spell, ICommanderState castingCommander, IBattleTroopState troop)
		{
			var tier = spell.GetHighestAvailableTier(castingCommander);

			// Caster level and spell damage power go to every bacteria lookup except the aura
			// lookup, which is made without them.
			var casterInfo = new BacteriaCasterInformation()
			{
				ScalingLevel = castingCommander.Level,
				SpellDamagePowerPercent = castingCommander.Stats.SpellDamagePowerPercent.GetValue()
			};
			var damageBeforeDamageResult = 0;
			var killDamageDone = 0;
			var totalKills = 0;
			// Summon spells also take effects from the bacterias on the summoned entity's battle
			// blueprint, on top of the tier's own bacterias counted below.
			if (tier.EffectType == SpellEffectType.Summon)
			{
				var bacteriaDefs = _mapEntityManifestRetriever.GetBattleBlueprint(tier.MapEntityToSummon).BacteriaDefinitions;
				foreach (var bacteriaTypeRef in bacteriaDefs)
				{
					var bacteriaDef = _bacteriaLookup.GetInformation(bacteriaTypeRef.BacteriaType, casterInfo);
					var effectData = bacteriaDef.CustomEffectData.CustomEffect;
					switch (effectData)
					{
						case GenericBacteriaCustomEffect.Damage:
							damageBeforeDamageResult += bacteriaDef.CustomEffectData.CustomEffectValue;
							break;
						case GenericBacteriaCustomEffect.KillAmount:
							totalKills += bacteriaDef.CustomEffectData.CustomEffectValue;
							// Kill effects are previewed as whole troops, each kill counting as
							// the target's full max health in damage. For example, 2 kills on a
							// troop with 10 max health add 20.
							killDamageDone += bacteriaDef.CustomEffectData.CustomEffectValue * troop.Stats.MaxHealth.GetValue();
							break;
						case GenericBacteriaCustomEffect.Aura:
							var auraBactInfo = _bacteriaLookup.GetInformation(bacteriaDef.AuraSettings.BacteriaToAdd.BacteriaType);
							// Spell power is applied here by hand as value times (1 + percent /
							// 100), rounded. For example, 10 at 50 percent gives 15, unless the
							// aura is marked as not affected by spell power.
							if (auraBactInfo.CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.Damage)
							{
								//Note; aura always look non-original. Make sure to update effect value when values are changed!
								damageBeforeDamageResult += auraBactInfo.CustomEffectData.IsNotAffectedBySpellPower
									? auraBactInfo.CustomEffectData.CustomEffectValue
									: (int)Math.Round(auraBactInfo.CustomEffectData.CustomEffectValue *
									                  (1.0 + casterInfo.SpellDamagePowerPercent * 0.01));
							}
							else if (auraBactInfo.CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.KillAmount)
							{
								totalKills += auraBactInfo.CustomEffectData.CustomEffectValue;
								killDamageDone += auraBactInfo.CustomEffectData.CustomEffectValue *
								                     troop.Stats.MaxHealth
									                     .GetValue();
							}
							break;
					}
				}
			}
			// Tier bacterias are counted for every spell, summons included. Chain effects add only
			// their value to the plain damage.
			foreach (var bactType in tier.Bacterias)
			{
				var bact = _bacteriaLookup.GetInformation(bactType.BacteriaType, casterInfo);
				var customEffectData = bact.CustomEffectData;
				switch (customEffectData.CustomEffect)
				{
					case GenericBacteriaCustomEffect.Damage:
						damageBeforeDamageResult += customEffectData.CustomEffectValue;
						break;
					case GenericBacteriaCustomEffect.KillAmount:
						totalKills += customEffectData.CustomEffectValue;
						killDamageDone += customEffectData.CustomEffectValue * troop.Stats.MaxHealth.GetValue();
						break;
					case GenericBacteriaCustomEffect.ChainFromTarget:
						damageBeforeDamageResult += customEffectData.CustomEffectValue;
						break;
				}
			}


			// Only the summed plain damage goes through the spell damage and damage-result
			// calculation, using the troop's current health, max health and size. Kill-based
			// damage skips this step.
			var result = BattleCalculator.GenerateDamageResult(troop.CurrentHealth, troop.Stats.MaxHealth.GetValue(), troop.Stats.Size, 
				BattleCalculator.DamageDoneToTroopBySpell(troop, damageBeforeDamageResult));
			// Kills from the calculation are added to the fixed kill counts. The previewed damage
			// is the calculated damage plus the kill-based damage.
			totalKills += result.Kills;
			var killDivDamage = result.Damage;
			return new SpellPreview()
			{
				DamageType = DamageType.Spell,
				Damage = killDivDamage + killDamageDone,
				Kills = totalKills
			};
		}
	}
}
