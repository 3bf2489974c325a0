/*
 * Map entity component describing a triggered message: its message type, a camera focus point
 * identifier, header and message text, and a sound key.
 */
using System;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IMessageTriggerComponent : IMapEntityComponent, IDisposable
    {
        MessageType MessageType { get; }
        CameraFocusPointIdentifier CameraFocusPointIdentifier { get; }
        string Header { get; }
        string Message { get; }
        string SoundKey { get; }
    }
}
