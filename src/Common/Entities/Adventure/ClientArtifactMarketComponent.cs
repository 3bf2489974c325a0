/*
 * Client artifact market: interacting opens the market menu for this entity and the visiting
 * commander.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;

namespace SongsOfConquest.Common.Entities.Adventure
{
   public class ClientArtifactMarketComponent : CommonArtifactMarketComponent, IClientMapEntityComponent
   {
      [Zenject.Inject]
      private IMenuSystemManager _menuSystemManager;

      /// <summary>
      /// Does not call the base Interact; opening the menu is the whole client reaction.
      /// </summary>
      public override void Interact(int interactorId, UnityEngine.Vector2Int interactionPoint)
      {
         _menuSystemManager.AdventureMenusystem.ShowArtifactMarketMenu(Entity.Id, interactorId);
      }
   }
}
