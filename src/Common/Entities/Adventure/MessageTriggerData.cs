/*
 * Data only for a message trigger: a camera focus, a message kind, and header, body and sound-key
 * strings that default to empty.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class MessageTriggerData
    {
        public CameraFocusPointIdentifier Camera;
        public MessageType MessageType = MessageType.StoryText;

        public string Header = string.Empty;
        public string Message = string.Empty;
        public string SoundKey = string.Empty;
    }
}
