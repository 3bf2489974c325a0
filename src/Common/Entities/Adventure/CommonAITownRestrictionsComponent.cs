/*
 * Shared base for AI town restrictions. Reading and writing a restriction both go to the
 * overridable data, so every change lands in the entity's stored data.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
   public abstract class CommonAITownRestrictionsComponent : AbstractAdventureMapEntityComponent<AITownRestrictionsComponentOverridableData, EmptyMapEntityComponentStaticData, IAITownRestrictionsComponent>, IAITownRestrictionsComponent, ITownRestrictions
   {
      public bool GetRestriction(TownRestrictions restriction) => OverridableData.GetRestriction(restriction);
      public void SetRestriction(TownRestrictions restriction, bool value) => OverridableData.SetRestriction(restriction, value);
   }
}
