/*
 * Data only: a story actor identifier plus visibility and effect-suppression flags, with "NoActor"
 * as None.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class StoryActorTriggerData
    {
        public const string None = "NoActor";

        public string Identifier;
        public bool IsVisible = false;
        public bool SuppressEffect = false;
    }
}
