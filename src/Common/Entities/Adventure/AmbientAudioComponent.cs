/*
 * Blueprint for ambient audio on map entities. The audio key set on the blueprint becomes the
 * starting key of each new overridable data, and the server and client types are named here.
 */
using UnityEngine;
using System;

namespace SongsOfConquest.Common.Entities.Adventure 
{
   public class AmbientAudioComponent : AbstractMapEntityComponentBlueprint
   {
      [SerializeField]
      private string _audioKey = string.Empty;

      public override IMapEntityComponentOverridableData CreateOverridableData()
      {
         return new AmbientAudioComponentOverridableData { AudioKey = _audioKey };
      }

      public override Type ServerComponentType => typeof(ServerAmbientAudioComponent);

      public override Type ClientComponentType => typeof(ClientAmbientAudioComponent);
   }
}
