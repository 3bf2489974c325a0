/*
 * Stop sign component identified by a string that applies StopSignChange values. It also holds a
 * serializable identifier wrapper and a blocking status where On is 0 and Off is 10.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IStopSignComponent : IMapEntityComponent
    {
        string Identifier { get; }

        void ApplyChange(StopSignChange change);
    }

    [Serializable]
    public struct StopSignIdentifier
    {
        public string Value;
    }

    public enum StopSignBlockingStatus
    { 
        On = 0,
        Off = 10
    }
}
