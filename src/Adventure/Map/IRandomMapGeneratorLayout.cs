/*
 * Describes a random map layout as read-only settings: identity, version, enabled flag, player
 * count, byte size, win conditions, the blueprint name as a string, sublayout containers, custom
 * win and lose texts, game config, atmosphere, music and fight-or-flight toggles.
 */
using Fennelia.AtmosphereNS;
using Fennelia.Sound;
using SongsOfConquest.Common.Map;
using System;

namespace SongsOfConquest.Adventure.Map
{
    public interface IRandomMapGeneratorLayout
    {
        string identifier { get; }
        string description { get; }
        bool enabled { get; }
        Version version { get; }
        AdventureWinCondition[] winConditions { get; }
        string name { get; }
        string blueprint { get; }
        int playerCount { get; }
        byte size { get; }
        RandomMapGeneratorLayoutContainer[] layouts { get; }
        string customWinText { get; }
        string customLoseText { get; }
        string gameConfig { get; }
        bool hostileRestrictions { get; }
        bool competitiveGroupedRegions { get; }
        AtmosphereCondition[] atmosphereConditions { get; }
        MusicType[] musicTypes { get; }
        bool fightOrFlightJoiningEnabled { get; }
        bool fightOrFlightFleeingEnabled { get; }

        /// <summary>
        /// These have the same names as the modServiceIdentifier and latestVersion arguments of
        /// IRandomMapGeneratorLayoutManifest.AddFromMod.
        /// </summary>
        string modServiceIdentifier { get; }
        string latestRegisteredVersion { get; }
    }
}
