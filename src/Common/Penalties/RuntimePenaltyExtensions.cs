/*
 * Turns penalties into display text and makes copies of penalties. GetLocalized switches on the
 * container's penalty type, casts its data to the matching class, and fills a localization key
 * with amounts, names and icons; a type with no case throws ArgumentOutOfRangeException. Copy
 * sends a penalty through Unity's JsonUtility and back to get a separate instance.
 */
using System;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Penalties
{
    public static class RuntimePenaltyExtensions
    {
        public static string GetLocalized
        (
            this RuntimePenaltyDataContainer container,
            ILocalizationHandler localizationHandler,
            IFactionLookup factionLookup,
            IClientAdventureFacade adventureFacade
        )
        {
            // This fallback text is returned only when the ReduceRecruitmentPool case finds no
            // troops configured; every other case that is handled overwrites it.
            var returnValue = "NOT LOCALIZED:" + container.PenaltyType;
            switch (container.PenaltyType)
            {
                case RuntimePenaltyType.LoseResource: {
                    var penaltyData = (RuntimePenaltyLoseResource) container.PenaltyData;
                    // The text shows the upper bound of AmountMinMax, so a range of 5 to 20 is
                    // displayed as losing 20. The actual withdrawal built in
                    // RuntimePenaltyUtilities can be smaller when the owner has less.
                    var resourceAmount = new Resource(penaltyData.Type, penaltyData.AmountMinMax.max);
                    
                    var inlineMessageSprite = UITextMeshIconUtilities.AppendResourceSprite(string.Empty, resourceAmount.Type);
                    returnValue = localizationHandler.GetText
                    (
                        "MapEntities/Generic/Penalty/LoseResource",
                        inlineMessageSprite,
                        "-",
                        resourceAmount.Amount.ToString().Bold(),
                        localizationHandler.GetPluralText(resourceAmount.GetLocalizationKey(), resourceAmount.Amount)
                    ).ColorNegative();
                    break;
                }
                case RuntimePenaltyType.DestroyOwnedBuilding: {
                    var penaltyData = (RuntimePenaltyDestroyOwnedBuilding) container.PenaltyData;
                    // Without an adventure facade the blueprint cannot be looked up, so the enum
                    // value's name is shown instead. With DestroyAll, 999 is passed as the count
                    // only so that the plural form of the name is chosen.
                    string entityName = adventureFacade != null
                        ? localizationHandler.GetPluralText(adventureFacade.MapEntities.GetBlueprint(penaltyData.BuildingToDestroy).NameKey, penaltyData.DestroyAll ? 999 : penaltyData.Amount)
                        : penaltyData.BuildingToDestroy.ToString();
                    
                    string localizationKey = "MapEntities/Generic/Penalty/DestroyOwnedBuilding";
                    // The "/All" key takes only the name. The plain key receives the amount first
                    // and then the name.
                    if (penaltyData.DestroyAll)
                    {
                        returnValue = (localizationKey + "/All").Localize(localizationHandler, entityName);
                    }
                    else
                    {
                        returnValue = localizationKey.Localize(localizationHandler, penaltyData.Amount, entityName);
                    }
                    break;
                }
                case RuntimePenaltyType.CreateHostile: {
                    var penaltyData = (RuntimePenaltyCreateHostile) container.PenaltyData;
                    // The spawn location value becomes part of the key, for example
                    // ".../CreateHostile/AroundWielders", so each location needs its own localized
                    // entry.
                    returnValue = $"MapEntities/Generic/Penalty/CreateHostile/{penaltyData.SpawnLocation}"
                        .Localize(localizationHandler, penaltyData.AmountOfHostiles);
                    break;
                }
                case RuntimePenaltyType.CreateRandomHostile: {
                    var penaltyData = (RuntimePenaltyCreateRandomHostile)container.PenaltyData;
                    returnValue = $"MapEntities/Generic/Penalty/CreateRandomHostile/{penaltyData.SpawnLocation}"
                        .Localize(localizationHandler, penaltyData.AmountOfHostiles);
                    break;
                }
                case RuntimePenaltyType.ReduceRecruitmentPool: {
                    RuntimePenaltyReduceRecruitmentPool penaltyData = (RuntimePenaltyReduceRecruitmentPool)container.PenaltyData;

                    if (penaltyData.TroopsToReduce.Count == 0)
                    {
                        // Logs the error and keeps the fallback text instead of throwing.
                        Debug.LogError("Troop penalty to reduce troops has no troops setup! You'll need to fix this!");
                    }
                    else
                    {
                        // Percentage is stored as a fraction and shown as a whole number: 0.25
                        // becomes 25.
                        int percentage = Mathf.RoundToInt(penaltyData.Percentage * 100);
                        
                        string troopsToDecrease = string.Empty;
                        // Joins the localized troop names with ", " and puts no separator after
                        // the last one, so three troops give "A, B, C".
                        for (int i = 0; i < penaltyData.TroopsToReduce.Count; i++)
                        {
                            TroopReference troopReference = penaltyData.TroopsToReduce[i];
                            string troopName = localizationHandler.GetPluralTextGeneric(factionLookup.GetUnit(troopReference).NameKey);

                            troopsToDecrease += troopName;
                            if (i < penaltyData.TroopsToReduce.Count - 1)
                            {
                                troopsToDecrease += ", ";
                            }
                        }

                        // Passes an anonymous object, so the localized string refers to its values
                        // by the names percentage and troopsToDecrease.
                        returnValue = "MapEntities/Generic/Penalty/ReduceRecruitmentPool".Localize(
                            localizationHandler,
                            new { percentage, troopsToDecrease });
                    }
                    break;
                }
                
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return returnValue;
        }
        
        /// <summary>
        /// Only the state that JsonUtility serializes is carried over; anything it skips comes back
        /// with default values.
        /// </summary>
        public static RuntimePenalty Copy(this RuntimePenalty penalty)
        {
            string serialized = JsonUtility.ToJson(penalty);
            return JsonUtility.FromJson<RuntimePenalty>(serialized);
        }
    }
}
