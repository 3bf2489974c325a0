/*
 * Base for menus: derived classes supply Active, receive an injected icon factory, and may
 * override the no-op open and close hooks.
 */
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	public abstract class AbstractMenu : IMenu, IPoolable
	{
		public abstract bool Active { get; set; }
		[Inject]
		protected IMenuIconFactory icons;
		public virtual bool ShowOnStart => false;
		
		public virtual void OnOpened() { }
		public virtual void OnClosed() { }
		
	}
}
