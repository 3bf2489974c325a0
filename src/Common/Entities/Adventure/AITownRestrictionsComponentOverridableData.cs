/*
 * Serializable restriction data for AI towns, adding nothing to its base.
 */
using System;
using Newtonsoft.Json;

namespace SongsOfConquest.Common.Entities.Adventure
{
   [Serializable]
   public class AITownRestrictionsComponentOverridableData : TownRestrictionsOverridableData
   {
   }
}
