/*
 * Builds the battle-side copy of a commander from its world state. Create copies identity,
 * faction, encounter and presentation fields into a new CommanderState. It gives each bacteria
 * reference a fresh id from the supplied id provider and copies the skills into a new list and the
 * stats with GetCopy. It then creates a new essence wallet from the wielder definition found for
 * the commander's reference. The per-battle spell counters start at zero.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate.Commander;
using System;
using UnityEngine;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Battle.Facade
{
    public class ServerBattleCommanderFacade : CommonBattleCommanderFacade, IServerBattleCommanderFacade
    {
        /// <summary>
        /// Maps a commander reference to its definition; here it only decides how the essence
        /// wallet is built.
        /// </summary>
        private IWielderLookup _wielderLookup;

        public ServerBattleCommanderFacade(IBattleState battleState, IWielderLookup wielderLookup, ILog log) : base(battleState, log)
        {
            _wielderLookup = wielderLookup;
        }

        public CommanderState Create(ICommanderState commander, IUniqueIdProvider idGenerator)
        {
            if (commander == null)
                throw new ArgumentNullException(nameof(commander));

            var state = new CommanderState(commander.Id, 0);
            state.Reference = commander.Reference;
            state.TeamId = commander.TeamId;
            state.DefinitionFactionIndex = commander.DefinitionFactionIndex;
            state.TeamFactionIndex = commander.TeamFactionIndex;
            state.EncounterName = commander.EncounterName;
            state.MapEditorIdentifier = commander.MapEditorIdentifier;
            state.BattleMusic = commander.BattleMusic;
            state.BattleSurrounding = commander.BattleSurrounding;
            // A new list is filled in the original order. Each entry is a Copy that takes its own
            // id from idGenerator, so three bacterias draw three ids.
            state.Bacterias = new System.Collections.Generic.List<SongsOfConquest.Common.Bacterias.BacteriaReference>();
            for (int i = 0; i < commander.Bacterias.Count; ++i)
            {
                state.Bacterias.Add(commander.Bacterias[i].Copy(idGenerator.GenerateUniqueId()));
            }
            // The list itself is new, so adding or removing skills on the battle commander leaves
            // the original commander's list unchanged.
            state.Skills = new System.Collections.Generic.List<SongsOfConquest.Common.Skills.SkillReference>(commander.Skills);
            state.Stats = commander.Stats.GetCopy();
            state.InternalState = commander.InternalState;
            state.StoredBuildingId = commander.StoredBuildingId;
            state.SpellbookQuickbar = commander.SpellbookQuickbar;

            // The lookup must succeed, because its Usage is read on the next line.
            var commanderDefinition = _wielderLookup.Get(commander.Reference);
            // The constructor receives true when the definition's usage lacks a functioning
            // essence wallet, and false when it has one.
            state.EssenceWallet = new EssenceWallet(!commanderDefinition.Usage.HasFunctioningEssenceWallet());

            // These counters are reset for the battle rather than taken from the commander.
            state.SpellsCastDuringCurrentTroop = 0;
            state.SpellsCastDuringCurrentBattleRound = 0;

            return state;
        }
    }
}
