/*
 * Immutable description of a dialogue speaker: display name, portrait loader, UI colour, team
 * colour index and world anchor position. The persona managers pass null for the name and portrait
 * when they find no subject.
 */
using SongsOfConquest.Client;
using UnityEngine;

namespace SongsOfConquest.Common.Dialogue
{
    public struct PersonaInformationPayload
    {
        public readonly string Name;
        public readonly IDynamicPortraitLoader Portrait;
        public readonly Color Color;
        public readonly int ColorIndex;
        public readonly Vector3 WorldPosition;

        public PersonaInformationPayload(string name, IDynamicPortraitLoader portrait, Color color, int colorIndex, Vector3 worldPosition)
        {
            Name = name;
            Portrait = portrait;
            Color = color;
            ColorIndex = colorIndex;
            WorldPosition = worldPosition;
        }
    }
}
