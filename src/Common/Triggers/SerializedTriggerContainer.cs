/*
 * Holds one trigger as plain serializable fields: identifier, delay, team id and data.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Triggers
{
    [Serializable]
    public class SerializedTriggerContainer
    {
        public string triggerIdentifier;
        public int delay;
        public int teamId;

        public string serializedData;
    }
}
