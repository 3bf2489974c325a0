/*
 * Defines a commander's data: localization keys, race, cost, regular and battle-only stats and
 * skills, specializations, faction, units, usage, skill pool, class and action providers.
 * Portraits, sketch, prefab and custom audio load asynchronously, while icon and pivot offset are
 * read directly. Flags cover codex and level-editor visibility, zombie generation and mod origin.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common
{
    public interface ICommanderDefinition
    {
        string UniqueName { get; }
        string NameKey { get; }
        string ShortNameKey { get; }
        string DescriptionKey { get; }
        string TitleKey { get; }
        string Race { get; }
        string CreateAudioKey(string key);
        Economy.Cost Cost { get; }
        /// <summary>
        /// Stats and BattleOnlyStats share the ICommanderStats type, as Skills and BattleOnlySkills
        /// share SkillReference[].
        /// </summary>
        SongsOfConquest.Common.Gamestate.Commander.ICommanderStats Stats { get; } 
        SongsOfConquest.Common.Gamestate.Commander.ICommanderStats BattleOnlyStats { get; }

        Bacterias.SerializableBacteriaDef[] Specializations { get; }
        Common.Skills.SkillReference[] Skills { get; }
        Common.Skills.SkillReference[] BattleOnlySkills { get; }
        int FactionIndex { get; }
        TroopReference[] Units { get; }
        CommanderUsageType Usage { get; }
        SkillPoolTypes SkillPool { get; }
        List<IScriptableObjectActionProvider> ActionProviders { get; }
        CommanderClassType Class { get; }
        bool ShowInCodex { get; }
        /// <summary>
        /// The portrait type defaults to Default, so the plain call loads the usual portrait.
        /// </summary>
        Async<UnityEngine.Sprite> LoadPortrait(CommanderPortraitType type = CommanderPortraitType.Default);
        Vector2 PortraitPivotOffset { get; }
        Sprite Icon { get; }
        Async<Sprite> LoadFullBodySketch();
        Async<GameObject> InstantiatePrefab();
        /// <summary>
        /// Spawn and death each name an AdventureSpecialEffectType.
        /// </summary>
        AdventureSpecialEffectType SpawnEffect { get; }
        AdventureSpecialEffectType DeathEffect { get; }
        bool SelectableInTheLevelEditor { get; }
        bool CanGenerateZombies { get; }
        bool IsMod { get;  }
        Async<AudioClip> LoadCustomAudio(CommanderCustomAudio type);
    }
}
