/*
 * Serializable, empty overridable data for the AI information component.
 */
namespace SongsOfConquest.Common.Entities.Adventure.Ai
{
   [System.Serializable]
   public class AiInformationComponentOverridableData : IMapEntityComponentOverridableData
   {
   }
}
