/*
 * Unity-serializable data holder for aura settings with no logic of its own; its defaults are a
 * one-hex radius, stackable and passable, with single-shot off.
 */
using System;
using SongsOfConquest.Common.Bacterias;
using UnityEngine;

namespace SongsOfConquest.Server.Bacterias.Utilities
{
    [Serializable]
    public class BacteriaAuraSettings
    {
        public AuraRecipients Recipients;
        public SerializableBacteriaDef BacteriaToAdd;
        [Tooltip("If true, this aura will only apply its bacteria once during a battle")]
        public bool IsSingleShot;
        public int HexRadius = 1;
        public bool IsStackable = true;
        [Tooltip("If you can walk through it without the bacteria being added or not")]
        public bool IsPassable = true;
    }
}
