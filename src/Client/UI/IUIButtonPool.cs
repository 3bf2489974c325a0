/*
 * A Zenject memory pool of buttons that also exposes all, active and inactive items as lists.
 */
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public interface IUIButtonPool : IMemoryPool<IUIButton>, IDespawnableMemoryPool<IUIButton>
    {
        IList<IUIButton> AllItems { get; }
        IList<IUIButton> ActiveItems { get; }
        IList<IUIButton> InActivectiveItems { get; }
    }
}
