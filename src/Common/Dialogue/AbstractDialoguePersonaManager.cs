/*
 * Turns a dialogue entry into the speaker name, portrait loader and colour that a dialogue window
 * shows. GetPersonaInformation sorts entries by persona type. The types in its first case go to
 * the abstract GetDynamicPersonaInformation, which subclasses implement. Every other type is
 * looked up in the persona manifest. For a manifest persona, the name key comes from the
 * definition's own key or from the commander, troop or map entity it references, and the portrait
 * loader is built from that same reference. That result is wrapped in an already completed Async,
 * so callers handle both paths the same way.
 */
using System;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client;
using UnityEngine;

namespace SongsOfConquest.Common.Dialogue
{
    /// <summary>
    /// The dialogue manager goes out and constructs a persona informationpayload that to be summed later to display a dialogue window
    /// </summary>
    public abstract class AbstractDialoguePersonaManager : IDialoguePersonaManager
    {
        private readonly IDialoguePersonaManifest _manifest;
        protected readonly IWielderLookup _wielderLookup;
        protected readonly ITroopLookup _troopLookup;

        private readonly IMapEntityManifest _mapEntityManifest;
        protected readonly ILocalizationHandler _localizationHandler;


        public AbstractDialoguePersonaManager(IDialoguePersonaManifest manifest, IWielderLookup wielderLookup, ITroopLookup troopLookup, 
            IMapEntityManifest mapEntityManifest, ILocalizationHandler localizationHandler)
        {
            _manifest = manifest;
            _wielderLookup = wielderLookup;
            _troopLookup = troopLookup;

            _mapEntityManifest = mapEntityManifest;
            _localizationHandler = localizationHandler;
        }

        /// <summary>
        /// The manifest keys definitions by ushort id, so the enum value is cast directly. With
        /// DialoguePersonaManifest this throws unless exactly one definition has that id.
        /// </summary>
        private IDialoguePersonaDefinition GetDefinition(PersonaTypes type)
        {
            return _manifest.GetDefinition((ushort)type);
        }

        /// <summary>
        /// Gets the localization key, which has been heavily overcomplicated given our need to grab this string from the instance of the actual object
        /// </summary>
        private string TryGetNameKeyFromPersona(IDialoguePersonaDefinition persona, out int pluralCount)
        {
            // Every path except Troop asks for singular text. Troop replaces this with the troop
            // reference's size, so a reference of size 5 requests the plural form for 5.
            pluralCount = 1;
            if (!string.IsNullOrEmpty(persona.NameKey))
            {
                // the persona has its own override key
                return persona.NameKey;
            }

            // Only reached when the persona has no key of its own. Sprite personas and unlisted
            // types have no referenced object to take a name from, so they return the persona's
            // NameKey unchanged.
            switch (persona.PortraitType)
            {
                case DynamicPortraitLoaderType.Commander:
                {
                    return _wielderLookup.Get(persona.CommanderReference).ShortNameKey;
                }
                case DynamicPortraitLoaderType.Troop:
                {
                    IUnitDefinition foundDefinition = _troopLookup.GetDefinition(persona.TroopReference);
                    // The size is read here so the caller can pick the plural form along with the
                    // troop's name key.
                    pluralCount = persona.TroopReference.Size;
                    return foundDefinition.NameKey;
                }
                case DynamicPortraitLoaderType.AdventureMapEntity:
                {
                    return _mapEntityManifest.GetBlueprint(persona.MapEntityBlueprintId).NameKey;
                }
                case DynamicPortraitLoaderType.Sprite:
                {
                    return persona.NameKey;
                }
            }

            return persona.NameKey;
        }

        /// <summary>
        /// Reads the same reference field per portrait type as TryGetNameKeyFromPersona, so the
        /// name and the portrait come from one source. An unlisted type throws instead of returning
        /// no loader.
        /// </summary>
        private IDynamicPortraitLoader GetPortraitLoader(IDialoguePersonaDefinition definition)
        {
            switch (definition.PortraitType)
            {
                case DynamicPortraitLoaderType.Commander:
                {
                    return new DynamicPortraitLoader(_wielderLookup, definition.CommanderReference);
                }
                case DynamicPortraitLoaderType.Troop:
                {
                    return new DynamicPortraitLoader(_troopLookup, definition.TroopReference);
                }
                case DynamicPortraitLoaderType.AdventureMapEntity:
                {
                    return new DynamicPortraitLoader(_mapEntityManifest, definition.MapEntityBlueprintId, definition.MapEntityLevel);
                }
                case DynamicPortraitLoaderType.Sprite:
                {
                    return new DynamicPortraitLoader(definition.Sprite);
                }
                default:
                    throw new NotImplementedException($"Missing implementation for {definition.PortraitType}");

            }
        }

        /// <summary>
        /// Handles the persona types in GetPersonaInformation's first case, which are not read from
        /// the persona manifest. It receives the interaction payload and the entry, and its Async
        /// may complete later.
        /// </summary>
        protected abstract Async<PersonaInformationPayload> GetDynamicPersonaInformation(DialogueInteractionPayload payload, DialogueDefinitionEntry dialogueEntry);


        public Async<PersonaInformationPayload> GetPersonaInformation(DialogueInteractionPayload payload, DialogueDefinitionEntry dialogueEntry)
        {
            // Unknown, Hero, ChildTroop, CustomSprite, CommanderIndex and WielderIndex carry no
            // manifest id of their own, so the subclass resolves them. All other values are
            // treated as manifest ids.
            switch (dialogueEntry.Person)
            {
                case PersonaTypes.Unknown:
                case PersonaTypes.Hero:
                case PersonaTypes.ChildTroop:
                case PersonaTypes.CustomSprite:
                case PersonaTypes.CommanderIndex:
                case PersonaTypes.WielderIndex:
                    return GetDynamicPersonaInformation(payload, dialogueEntry);
                default:
                    {
                        // else we look up the uniform definition.
                        var definition = GetDefinition(dialogueEntry.Person);
                        // Must run before the localization call, because it sets pluralCount.
                        var nameKey = TryGetNameKeyFromPersona(definition, out int pluralCount);

                        // nameKey is also passed as TryGetPluralText's third argument. Manifest
                        // personas always get the neutral team colour index for team 0 and
                        // Vector3.negativeInfinity as the payload's vector value.
                        return Async<PersonaInformationPayload>.MakePrecompleted(new PersonaInformationPayload(_localizationHandler.TryGetPluralText(nameKey, pluralCount, nameKey),GetPortraitLoader(definition), 
                            definition.Color, TeamColorExtensions.GetTeamColorIndex(TeamColor.Neutral, 0), Vector3.negativeInfinity));
                    }
            }
        }
    }
}
