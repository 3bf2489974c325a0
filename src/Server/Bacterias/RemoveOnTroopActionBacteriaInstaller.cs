/*
 * Gives a troop a set of extra bacterias while this bacteria is active, and ends this bacteria
 * when the troop takes the configured action, which is currently only moving. On enable the listed
 * bacterias are added with this bacteria's reference passed along. On disable every bacteria on
 * the troop whose ParentId matches that reference is removed, so the two steps are linked by the
 * parent id rather than by stored handles. The installer's settings reach both the tooltip
 * provider and the bacteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Menu.Tooltip;
using Fennelia.Pathfinding;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "RemoveOnTroopActionBacteria", menuName = "Commanders/Bacterias/Installers/Troops/RemoveOnTroopActionBacteria")]
    public class RemoveOnTroopActionBacteriaInstaller : BacteriaInstaller
    {
        /// <summary>
        /// Only TroopMoved exists, and HandleAnyStackMoved checks for it explicitly.
        /// </summary>
        public enum TroopAction
        {
            TroopMoved
        }
        
        [Serializable] public class Settings
        {
            public TroopAction Action;
            /// <summary>
            /// Each entry's type and duration are used both for the tooltip and for the bacterias
            /// added on enable.
            /// </summary>
            public List<AbstractBacteria.BacteriaDef> BacteriasToAddAtStart = new List<AbstractBacteria.BacteriaDef>();
        }

        [SerializeField] internal Settings _settings;

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            return container.Instantiate<RemoveOnTroopActionTooltipProvider>(new object[]{_settings});
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            InstallBacteriaFactory<RemoveOnTroopActionBacteria>(container, types, subContainer =>
            {
                subContainer.Bind<Settings>().FromInstance(_settings).AsSingle();
            });
        }
    }

    public class RemoveOnTroopActionTooltipProvider : IBacteriaTooltipProvider
    {
        private RemoveOnTroopActionBacteriaInstaller.Settings _settings;
        
        public RemoveOnTroopActionTooltipProvider(RemoveOnTroopActionBacteriaInstaller.Settings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            _settings = settings;
        }

        private TooltipDescription GetTooltip(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaCasterInformation casterInformation)
        {
            string keyName = BacteriaReferenceUtility.GetLocalizationNameKey(type);
            
            // The action enum's name is appended to the key, for example .../Action/TroopMoved,
            // and its localized text is formatted into the generic description.
            string action = ("Bacterias/RemoveOnActionBacteria/Description/Action/" + _settings.Action).Localize(lh);
            string description = "Bacterias/RemoveOnActionBacteria/Description".Localize(lh, action);
            
            // Each start bacteria adds a newline and its description, so two entries give the base
            // text, a newline, the first, a newline and the second. An empty list leaves the base
            // text.
            description = _settings.BacteriasToAddAtStart.Aggregate(description,
                (current, bacteria) =>
                    current + "\n" + DetailUtilities.GetBacteriaDescription(bacteriaLookup.GetDetails(bacteria.BacteriaType, bacteria.Duration.Type, bacteria.Duration.Duration, casterInformation), lh));

            return new TooltipDescription(keyName.Localize(lh), description.TrimEnd(new char[] {'\r', '\n'}));
        }

        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
        {
            var tooltip = GetTooltip(lh, bacteriaLookup, type, casterInformation);
            return new PlainTextDetails
            {
                Title = tooltip.Header,
                Text = tooltip.Text
            };
        }

        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
        {
            return new BacteriaInformation();
        }
    }
        
    public class RemoveOnTroopActionBacteria : AbstractBattleTroopBacteria
    {
        private RemoveOnTroopActionBacteriaInstaller.Settings _settings;
        /// <summary>
        /// Set once AddBacterias has run, so RemoveAddedBacterias does nothing before that or a
        /// second time.
        /// </summary>
        private bool _addedBacterias;

        public RemoveOnTroopActionBacteria(RemoveOnTroopActionBacteriaInstaller.Settings settings, Battle.IServerBattleFacade battleFacade): base(battleFacade)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            _settings = settings;
        }

        protected override void HandleEnabled()
        {
            AddBacterias();
        }
        protected override void HandleDisabled()
        {
            RemoveAddedBacterias();
        }
        
        protected override void HandleAnyStackMoved(IBattleTroopState stackThatMoved, PathNode[] oldPath)
        {
            // Moves of any other stack are ignored; only this troop's own move counts.
            if (_settings.Action == RemoveOnTroopActionBacteriaInstaller.TroopAction.TroopMoved &&
                stackThatMoved.Id == BattleTroop.Id)
            {
                // The removal targets this bacteria itself through _bacteriaReference, not the
                // bacterias it added.
                BacteriaSystemChangeSet.RemoveBacteria(BattleTroop.Id, BattleTroop.GetType(), _bacteriaReference);
            }
        }

        private void AddBacterias()
        {
            // Set before the loop, so even an empty list marks the additions as done.
            _addedBacterias = true;
            var commanderState = _battleFacade.Commanders.Get(BattleTroop.CommanderId);
            for (int i = 0; i < _settings.BacteriasToAddAtStart.Count; i++)
            {
                var bacteria = _settings.BacteriasToAddAtStart[i];
                // _bacteriaReference is passed as the last argument, and RemoveAddedBacterias
                // later selects bacterias whose ParentId equals this reference's Id. Every entry
                // uses the commander's current level and spell damage power.
                BacteriaSystemChangeSet.AddBacteria(BattleTroop.Id, BattleTroop.GetType(),
                                                       bacteria.BacteriaType, new BacteriaDuration(bacteria.Duration.Type, bacteria.Duration.Duration),
                                                       new BacteriaCasterInformation{ScalingLevel = commanderState.Level, SpellDamagePowerPercent = commanderState.Stats.SpellDamagePowerPercent.GetValue()}, _bacteriaReference);
            }
        }

        private void RemoveAddedBacterias()
        {
            if (_addedBacterias && BattleTroop != null)
            {
                // ToArray takes a snapshot of the matches before any removal is queued.
                var bacteriasReferencesToRemove = BattleTroop.Bacterias.Where(x => x.ParentId == _bacteriaReference.Id).ToArray();
                for (int i = 0; i < bacteriasReferencesToRemove.Length; i++)
                {
                    BacteriaSystemChangeSet.RemoveBacteria(BattleTroop.Id, BattleTroop.GetType(), bacteriasReferencesToRemove[i]);
                }
                _addedBacterias = false;
            }
        }
    }
}
