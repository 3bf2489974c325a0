/*
 * Grants a team a recurring income while the bacteria is enabled. Enabling queues a
 * register-income request for the owner's team, and disabling queues the matching unregister
 * request. The bacteria's reference id is the key in both requests. Two fields record whether, and
 * for which team, income is currently registered, so repeated enables or disables send no
 * duplicate requests. Initialization marks the income as already registered when the team facade
 * reports one under this id.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Bacterias
{
    public class IncomeBacteria : AbstractBacteria
    {
        private IServerAdventureFacade _adventureFacade;

        /// <summary>
        /// The template for the income; a copy is sent with each registration.
        /// </summary>
        private IncomeDefinition _income;
        private IncomeSourceType _incomeSourceType;
        /// <summary>
        /// True while a register request is outstanding for _registeredTeamId; it guards both
        /// RegisterIncome and UnregisterIncome.
        /// </summary>
        private bool _didRegister;
        
        /// <summary>
        /// -1 until a registration is seen or made; it is kept so that unregistering targets the
        /// team that was registered, even if the owner's team has changed since.
        /// </summary>
        private int _registeredTeamId = -1;

        public IncomeBacteria(IServerAdventureFacade adventureFacade,
            IncomeDefinition income, IncomeSourceType incomeSourceType)
        {
            _adventureFacade = adventureFacade;

            _income = income;
            _incomeSourceType = incomeSourceType;
        }

        protected override void HandleInitialize()
        {
            // The base initialization runs before the existing-income check.
            base.HandleInitialize();

            int teamId = ((ICommonAdventureFacade)_adventureFacade).Bacterias.GetTeamIdForOwner(RegisteredOwner);
            // When income under this id already exists for the team, taking over the flags stops
            // the next enable from queuing a second registration and lets a disable remove the
            // existing one.
            if (_adventureFacade.Teams.HasRegisteredIncome(teamId, _bacteriaReference.Id))
            {
                _didRegister = true;
                _registeredTeamId = teamId;
            }
        }

        protected override void HandleEnabled()
        {
            // Registration is queued as a change-set request and not applied to the team state
            // here.
            RegisterIncome();
        }

        protected override void HandleDisabled()
        {
            UnregisterIncome();
        }

        // The income bacteria only exists during the Adventure,
        // so it counts rounds on the adventure timeline.
        protected override int GetCurrentRoundNumber()
        {
            return _adventureFacade.Teams.CurrentRound;
        }

        protected override int GetTeamIdForOwner()
        {
            return ((ICommonAdventureFacade)_adventureFacade).Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }

        private void RegisterIncome()
        {
            if (!_didRegister)
            {
                int teamId = ((ICommonAdventureFacade)_adventureFacade).Bacterias.GetTeamIdForOwner(RegisteredOwner);
                // Owners with no team (-1) or belonging to the neutral team get no income; the
                // flag stays false, so a later enable retries.
                if (teamId != -1 && _adventureFacade.Teams.GetNeutralTeamId != teamId)
                {
                    // A copy is registered so that later changes to the shared installer
                    // definition do not alter incomes that are already registered.
                    IncomeDefinition copy = _income.GetCopy();
                    _registeredTeamId = teamId;
                    // The flags are set before the request is queued, so a second enable in the
                    // same change set does nothing.
                    _didRegister = true;

                    BacteriaSystemChangeSet.AddRequest(new RegisterIncomeCommand.Request(_registeredTeamId, 
                        _bacteriaReference.Id, copy, _incomeSourceType));
                }
            }
        }

        private void UnregisterIncome()
        {
            if (_didRegister)
            {
                // The flag is cleared first, so repeated disables queue only one unregister
                // request.
                _didRegister = false;
                BacteriaSystemChangeSet.AddRequest(new UnregisterIncomeCommand.Request(_registeredTeamId,
                    _bacteriaReference.Id));
            }
        }


        public override bool ContainsGlobals
        {
            get { return false; }
        }

        public override bool IsBasedOnDynamicData
        {
            get { return false; }
        }

        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args)
        {
            
        }

        protected override void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args)
        {
            
        }

        public override void ApplyGlobalModifiers()
        {
            
        }

        public override void ApplyInheritanceModifiers()
        {
            
        }

        public override void RemoveAllModifiers()
        {
            
        }
    }
}
