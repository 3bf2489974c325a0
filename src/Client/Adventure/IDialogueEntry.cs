/*
 * Poolable dialogue line that writes text against a camera and parent transform, then passes
 * itself to OnComplete.
 */
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Adventure
{
    public interface IDialogueEntry : IPoolable
    {
        void WriteText(string text, ICamera mainCamera, UnityEngine.Transform parentTransform);
        System.Action<IDialogueEntry> OnComplete { get; set; }
    }
}
