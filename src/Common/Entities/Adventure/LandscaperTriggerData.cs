/*
 * Data only: a landscaper identifier and the constant "NoLandscaper" named None.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class LandscaperTriggerData
    {
        public const string None = "NoLandscaper";

        public string Identifier;
    }
}
