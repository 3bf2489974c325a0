/*
 * Client ambient audio component; the audio key and its change callback come from the shared base.
 */
namespace SongsOfConquest.Common.Entities.Adventure 
{
	public class ClientAmbientAudioComponent : CommonAmbientAudioComponent
	{
	}
}
