/*
 * One trigger action as configured in the level editor. Type selects the action, and the matching
 * payload field holds its settings, because the editor shows only the field whose
 * LevelEditorShowIf value equals Type. Every payload is allocated at construction, so a
 * TriggerData holds an instance of each payload whatever its Type, though only one is meant to be
 * used. CanBeTriggeredByAi reports whether the AI may fire the trigger.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.LevelEditor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class TriggerData : ITriggerData
    {
        /// <summary>
        /// Used as the message of the single default dialogue entry below.
        /// </summary>
        public const string DefaultDialogueEntryText = "Hey there, stranger!";

        public TriggerType Type;

        /// <summary>
        /// Every listed type returns false, and any unlisted type falls through to the final return
        /// false. The property is therefore false for every Type; for example, Tutorial and
        /// TownRestriction are not listed and still yield false.
        /// </summary>
        public Boolean CanBeTriggeredByAi
        {
            get
            {
                switch (Type)
                {
                    case TriggerType.Message:
                    case TriggerType.Dialogue:
                    case TriggerType.Reward:
                    case TriggerType.Penalty:
                    case TriggerType.UnbanCommander:
                    case TriggerType.UnbanBuilding:
                    case TriggerType.RemoveTrigger:
                    case TriggerType.StoryActor:
                    case TriggerType.StoryObjective:
                    case TriggerType.GameOver:
                    case TriggerType.Landscaper:
                    case TriggerType.Music:
                    case TriggerType.AutoSave:
                    case TriggerType.Signal:
                    case TriggerType.ConvertCommander:
                    case TriggerType.SpawnCommander:
                    case TriggerType.Teleport:
                    case TriggerType.GatherCommanders:
                    case TriggerType.KillTeam:
                    case TriggerType.IsBroken:
                    case TriggerType.Claim:
                    case TriggerType.RemoveCommander:
                    case TriggerType.EndTurn:
                    case TriggerType.GameConfig:
                    case TriggerType.Atmosphere:
                    case TriggerType.GameCriteriaVariable:
                    case TriggerType.StopSign:
                    case TriggerType.MagicGate:
                    case TriggerType.PlaySound:
                    case TriggerType.SpawnHostile:
                    case TriggerType.FadeToBlack:
                    case TriggerType.Portal:
                    case TriggerType.Pause:
                    case TriggerType.KillHostile:
                    case TriggerType.MapEntity:
                        return false;
                }

                return false;
            }
        }

        /// <summary>
        /// A new trigger starts with one dialogue entry, spoken by the Traveler persona with
        /// DefaultDialogueEntryText.
        /// </summary>
        [LevelEditorShowIf("Type", TriggerType.Dialogue)]
        public DialogueDefinition DialogueDefinition = new DialogueDefinition
        {
            Entries = new List<DialogueDefinitionEntry>
            {
                new DialogueDefinitionEntry
                {
                    Person = PersonaTypes.Traveler,
                    Message = DefaultDialogueEntryText,
                }
            }
        };

        /// <summary>
        /// This is allocated even for non-Message triggers, which lets TriggerContainer.ToString
        /// read triggerData[0].MessageData.Message whatever that trigger's Type is.
        /// </summary>
        [LevelEditorShowIf("Type", TriggerType.Message)]
        public MessageTriggerData MessageData = new MessageTriggerData();

        [LevelEditorShowIf("Type", TriggerType.Reward)]
        public RuntimeReward Reward = new RuntimeReward();

        [LevelEditorShowIf("Type", TriggerType.Penalty)]
        public RuntimePenalty Penalty = new RuntimePenalty();

        [LevelEditorShowIf("Type", TriggerType.UnbanCommander)]
        public UnbanCommanderTriggerData CommanderToUnban = new UnbanCommanderTriggerData();

        [LevelEditorShowIf("Type", TriggerType.UnbanBuilding)]
        public UnbanBuildingTriggerData BuildingToUnban = new UnbanBuildingTriggerData();

        [LevelEditorShowIf("Type", TriggerType.StoryActor)]
        public StoryActorTriggerData StoryActor = new StoryActorTriggerData();

        [LevelEditorShowIf("Type", TriggerType.StoryObjective)]
        public StoryObjectiveTriggerData StoryObjective = new StoryObjectiveTriggerData();

        [LevelEditorShowIf("Type", TriggerType.GameOver)]
        public GameOverTriggerData GameOver = new GameOverTriggerData();

        [LevelEditorShowIf("Type", TriggerType.Landscaper)]
        public LandscaperTriggerData Landscaper = new LandscaperTriggerData();

        [LevelEditorShowIf("Type", TriggerType.ConvertCommander)]
        public ConvertCommanderTriggerData ConvertCommander = new ConvertCommanderTriggerData();

        [LevelEditorShowIf("Type", TriggerType.Music)]
        public MusicTriggerData Music = new MusicTriggerData();

        [LevelEditorShowIf("Type", TriggerType.AutoSave)]
        public AutoSaveTriggerData AutoSave = new AutoSaveTriggerData();

        [LevelEditorShowIf("Type", TriggerType.SpawnCommander)]
        public SpawnCommanderTriggerData SpawnCommander = new SpawnCommanderTriggerData();

        [LevelEditorShowIf("Type", TriggerType.RemoveCommander)]
        public RemoveCommanderTriggerData RemoveCommander = new RemoveCommanderTriggerData();

        /// <summary>
        /// A fresh TeleportTriggerData starts with Team set to Player1 and Type set to its first
        /// value, TriggeringWielder.
        /// </summary>
        [LevelEditorShowIf("Type", TriggerType.Teleport)]
        public TeleportTriggerData Teleport = new TeleportTriggerData();

        [LevelEditorShowIf("Type", TriggerType.GatherCommanders)]
        public GatherCommandersTriggerData GatherCommanders = new GatherCommandersTriggerData();

        [LevelEditorShowIf("Type", TriggerType.KillTeam)]
        public KillTeamTriggerData KillTeam = new KillTeamTriggerData();

        [LevelEditorShowIf("Type", TriggerType.IsBroken)]
        public IsBrokenTriggerData IsBroken = new IsBrokenTriggerData();

        [LevelEditorShowIf("Type", TriggerType.Claim)]
        public ClaimTriggerData Claim = new ClaimTriggerData();

        [LevelEditorShowIf("Type", TriggerType.EndTurn)]
        public EndTurnTriggerData EndTurn = new EndTurnTriggerData();

        [LevelEditorShowIf("Type", TriggerType.GameConfig)]
        public GameConfigTriggerData GameConfig = new GameConfigTriggerData();

        [LevelEditorShowIf("Type", TriggerType.Atmosphere)]
        public AtmosphereTriggerData Atmosphere = new AtmosphereTriggerData();

        [LevelEditorShowIf("Type", TriggerType.GameCriteriaVariable)]
        public GameCriteriaVariableTriggerData gameCriteriaVariable = new GameCriteriaVariableTriggerData();

        [LevelEditorShowIf("Type", TriggerType.StopSign)]
        public StopSignTriggerData StopSign = new StopSignTriggerData();

        [LevelEditorShowIf("Type", TriggerType.MagicGate)]
        public MagicGateTriggerData MagicGate = new MagicGateTriggerData();

        [LevelEditorShowIf("Type", TriggerType.PlaySound)]
        public PlaySoundTriggerData PlaySound = new PlaySoundTriggerData();

        [LevelEditorShowIf("Type", TriggerType.SpawnHostile)]
        public SpawnHostileTriggerData SpawnHostile = new SpawnHostileTriggerData();

        [LevelEditorShowIf("Type", TriggerType.KillHostile)]
        public KillHostileTriggerData KillHostile = new KillHostileTriggerData();

        [LevelEditorShowIf("Type", TriggerType.FadeToBlack)]
        public FadeToBlackTriggerData FadeToBlack = new FadeToBlackTriggerData();

        [LevelEditorShowIf("Type", TriggerType.Portal)]
        public PortalTriggerData Portal = new PortalTriggerData();

        [LevelEditorShowIf("Type", TriggerType.Pause)]
        public PauseTriggerData Pause = new PauseTriggerData();

        [LevelEditorShowIf("Type", TriggerType.MapEntity)]
        public MapEntityTriggerData MapEntity = new MapEntityTriggerData();

        /// <summary>
        /// Tutorial, SpecialEffect, HostileGrowth, PreventWallConstruction and TownRestriction are
        /// missing from the CanBeTriggeredByAi switch, so they reach its final return.
        /// </summary>
        [LevelEditorShowIf("Type", TriggerType.Tutorial)]
        public TutorialTriggerData Tutorial = new TutorialTriggerData();

        [LevelEditorShowIf("Type", TriggerType.SpecialEffect)]
        public SpecialEffectTriggerData SpecialEffect = new SpecialEffectTriggerData();

        [LevelEditorShowIf("Type", TriggerType.HostileGrowth)]
        public HostileGrowthTriggerData HostileGrowth = new HostileGrowthTriggerData();

        [LevelEditorShowIf("Type", TriggerType.PreventWallConstruction)]
        public PreventWallConstructionTriggerData PreventWallConstruction = new PreventWallConstructionTriggerData();

        [LevelEditorShowIf("Type", TriggerType.TownRestriction)]
        public TownRestrictionTriggerData TownRestriction = new TownRestrictionTriggerData();

        /// <summary>
        /// Unlike the payloads above, this has no initializer and stays null until it is set.
        /// </summary>
        [LevelEditorShowIf("Type", TriggerType.RemoveTrigger)]
        public String TriggerToRemove;

        private const Boolean ShowCanBeTriggeredByAi = false;
    }
}
