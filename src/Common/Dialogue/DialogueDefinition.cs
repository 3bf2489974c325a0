/*
 * Serializable data for scripted dialogue. A DialogueDefinition holds an ordered list of entries.
 * Each entry names a speaker persona, an optional troop or wielder reference, a team, a header, a
 * message, a sound key and a camera focus. Whenever Unity serializes or deserializes an entry,
 * DialogueDefinitionRepairer rewrites the listed named persona values. Each becomes CommanderIndex
 * or WielderIndex, plus the reference copied from that persona's manifest definition. The repairer
 * reads a static manifest, so SetManifest has to run before any entry holding one of those values
 * passes through serialization.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

namespace SongsOfConquest.Common.Dialogue
{
    [Serializable]
    public class DialogueDefinition
    {
        /// <summary>
        /// Entries keep their list order.
        /// </summary>
        public List<DialogueDefinitionEntry> Entries = new List<DialogueDefinitionEntry>();
    }

    [Serializable]
    public class DialogueDefinitionEntry : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Unknown is one of the types the persona manager hands to its subclass rather than the
        /// manifest.
        /// </summary>
        public PersonaTypes Person = PersonaTypes.Unknown;

        /// <summary>
        /// The level editor shows this field only for CommanderIndex. The repairer fills it when
        /// converting the second group of listed personas.
        /// </summary>
        [LevelEditorShowIf(nameof(Person), PersonaTypes.CommanderIndex)]
        public TroopReference TroopReference;

        /// <summary>
        /// Shown only for WielderIndex. The repairer fills it from the manifest definition's
        /// CommanderReference.
        /// </summary>
        [LevelEditorShowIf(nameof(Person), PersonaTypes.WielderIndex)]
        public CommanderReference WielderReference;

        /// <summary>
        /// Visibility is decided by calling CanSetTeam on the entry.
        /// </summary>
        [LevelEditorShowIf(nameof(CanSetTeam))]
        public StartingTeamType Team;

        public DialogueHeaderType HeaderType;

        /// <summary>
        /// Only meaningful when HeaderType is Custom.
        /// </summary>
        [LevelEditorShowIf(nameof(HeaderType), DialogueHeaderType.Custom)]
        public string Header = string.Empty;

        public string Message = string.Empty;
        public string SoundKey = string.Empty;
        public CameraFocusPointIdentifier Camera;

        [Preserve]
        public DialogueDefinitionEntry()
        {
        }

        /// <summary>
        /// Repairs on both save and load, so an entry is stored with its converted persona
        /// whichever happens first.
        /// </summary>
        public void OnBeforeSerialize()
        {
            DialogueDefinitionRepairer.TryRepair(this);
        }

        /// <summary>
        /// Unity calls this after loading field values. Repeating the repair is harmless, because
        /// converted entries hold CommanderIndex or WielderIndex, which the repairer leaves alone.
        /// </summary>
        public void OnAfterDeserialize()
        {
            DialogueDefinitionRepairer.TryRepair(this);
        }

        /// <summary>
        /// Two entries with the same persona and references but different messages produce the same
        /// identifier.
        /// </summary>
        public string UniqueIdentifier => $"{Person}-{TroopReference.ToString()}-{WielderReference.Name}";

        /// <summary>
        /// Named only through an attribute, so [Preserve] keeps Unity's code stripping from
        /// removing it.
        /// </summary>
        [Preserve]
        public bool CanSetTeam()
        {
            // Unknown, ChildTroop, Hero and CustomSprite hide the team field. Every other persona,
            // including CommanderIndex and WielderIndex, allows one.
            return Person != PersonaTypes.Unknown && Person != PersonaTypes.ChildTroop && Person != PersonaTypes.Hero && Person != PersonaTypes.CustomSprite;
        }
    }

    /// <summary>
    /// We've updated some of the types, breaking many serialized registries. This will allow us to cloak the typebreaking for older content
    /// </summary>
    [Preserve]
    public static class DialogueDefinitionRepairer
    {
        /// <summary>
        /// Shared by every entry. It is null until SetManifest runs, and repairing a listed persona
        /// before then fails on the null manifest.
        /// </summary>
        private static IDialoguePersonaManifest _manifest;

        public static void SetManifest(IDialoguePersonaManifest manifest)
        {
            _manifest = manifest;
        }

        /// <summary>
        /// The definition is looked up under the entry's current persona value before Person is
        /// overwritten. Afterwards that id no longer exists on the entry.
        /// </summary>
        public static void TryRepair(DialogueDefinitionEntry definitionEntry)
        {
            void HandleRepairWalk()
            {
                var definition = _manifest.GetDefinition((ushort)definitionEntry.Person);
                definitionEntry.Person = PersonaTypes.CommanderIndex;
                definitionEntry.TroopReference = definition.TroopReference;
            }

            void HandleRepairWield()
            {
                var definition = _manifest.GetDefinition((ushort)definitionEntry.Person);
                definitionEntry.Person = PersonaTypes.WielderIndex;
                definitionEntry.WielderReference = definition.CommanderReference;
            }

            // Values not listed, including CommanderIndex and WielderIndex, fall through
            // unchanged.
            switch (definitionEntry.Person)
            {
                // These personas become WielderIndex, carrying the commander reference from their
                // manifest definition.
                case PersonaTypes.Builder:
                case PersonaTypes.Zip:
                case PersonaTypes.Witch:
                case PersonaTypes.Pot:
                case PersonaTypes.Captain:
                case PersonaTypes.Lass:
                case PersonaTypes.Detective:
                case PersonaTypes.Thief:
                case PersonaTypes.Boyki:
                case PersonaTypes.BreonaGruebaum:
                case PersonaTypes.Devi:
                case PersonaTypes.Nissa:
                case PersonaTypes.Bragan:
                case PersonaTypes.GarthLindale:
                case PersonaTypes.Magic:
                case PersonaTypes.Stardust:
                case PersonaTypes.Knight:
                case PersonaTypes.Sorcerer:
                case PersonaTypes.Wizard:
                case PersonaTypes.Recorder:
                case PersonaTypes.BattleWitch:
                    HandleRepairWield();
                    break;
                // These personas become CommanderIndex, carrying the troop reference from their
                // manifest definition.
                case PersonaTypes.ProceduralCharacterSquire:
                case PersonaTypes.ProceduralCharacterRecruit:
                case PersonaTypes.ProceduralCharacterCaptain:
                case PersonaTypes.ProceduralCharacterGrandMaster:
                case PersonaTypes.ProceduralCharacterHighMage:
                case PersonaTypes.ProceduralCharacterArchmage:
                case PersonaTypes.ProceduralCharacterGoblin:
                case PersonaTypes.ProceduralCharacterOgre:
                case PersonaTypes.ProceduralCharacterSoldier:
                case PersonaTypes.ProceduralCharacterCommander:
                case PersonaTypes.ProceduralCharacterApprentice:
                case PersonaTypes.ProceduralCharacterWarlock:
                case PersonaTypes.ProceduralCharacterElfScout:
                case PersonaTypes.ProceduralCharacterElfWarden:
                case PersonaTypes.ProceduralCharacterRecruitV2:
                case PersonaTypes.UgrataV2ProceduralCharacterSquire:
                case PersonaTypes.UgrataV2ProceduralCharacterRecruit:
                case PersonaTypes.UgrataV2ProceduralCharacterSoldier:
                case PersonaTypes.UgrataV2ProceduralCharacterCommander:
                case PersonaTypes.UgrataV2ProceduralCharacterMister:
                case PersonaTypes.UgrataV2ProceduralCharacterWarlord:
                case PersonaTypes.ProceduralCharacterElfRaider:
                case PersonaTypes.ProceduralCharacterElfRanger:
                case PersonaTypes.ProceduralCharacterCaptainV2:
                case PersonaTypes.HumanAI:
                    HandleRepairWalk();
                    break;
            }
        }
    }
}
