/*
 * Reads AI difficulty tuning from the injected game config and turns it into typed values per
 * difficulty, along with a readable dump of the settings for logs. Each feature has an on/off key,
 * aiDifficulties.{feature}.enabled, which counts as on when missing. Most getters return a neutral
 * value when the feature is off: 1 for multipliers, 0 for modifiers, int.MaxValue for limits, or
 * the least restrictive enum. When the feature is on, they read the per-difficulty key with that
 * same neutral value as the fallback. Starting resources add one more key segment per resource
 * type, and the only shared state is the config plus three enum value arrays cached at
 * construction.
 */
namespace SongsOfConquest.Common.Ai
{
    using System;
    using System.Text;
    using Economy;
    using UnityEngine;
    using UnityEngine.Scripting;
    using Fennelia.GameConfig;
    using Zenject;

    public class AiDifficultySettings : IAiDifficultySettings
    {
        /// <summary>
        /// Zenject fills this by field injection after construction, so it is null inside the
        /// constructor, and any call made before injection throws a NullReferenceException.
        /// </summary>
        [Inject]
        private IGameConfig _gameConfig = null;

        /// <summary>
        /// Enum.GetValues orders members by their underlying value, so these arrays fix the order
        /// of log lines and of resource entries.
        /// </summary>
        private readonly ResourceType[] _resourceTypeValues;
        private readonly AiDifficultySettingFeature[] _allFeatureValues;
        private readonly AiDifficulty[] _allDifficulties;

        /// <summary>
        /// [Preserve] keeps Unity's managed code stripping from removing this constructor; the
        /// constructor only caches enum arrays and never touches _gameConfig, which is not injected
        /// yet.
        /// </summary>
        [Preserve]
        public AiDifficultySettings()
        {
            _resourceTypeValues = (ResourceType[])Enum.GetValues(typeof(ResourceType));
            _allFeatureValues = (AiDifficultySettingFeature[])Enum.GetValues(typeof(AiDifficultySettingFeature));
            _allDifficulties = (AiDifficulty[])Enum.GetValues(typeof(AiDifficulty));
        }

        /// <summary>
        /// Writes the default difficulty first, then every feature's block, with
        /// AppendLine(string.Empty) adding a blank line after each block.
        /// </summary>
        public string GetLogString()
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine($"Default ai difficulty:{GetDefaultDifficulty()}");

            foreach (AiDifficultySettingFeature feature in _allFeatureValues)
            {
                result.AppendLine(GetLogString(feature));
                result.AppendLine(string.Empty);
            }

            return result.ToString();
        }

        /// <summary>
        /// Builds one feature's block: a header with the enabled flag, then one line per difficulty
        /// that has an explicit key. The enabled flag does not gate the lines, so values are shown
        /// even for disabled features.
        /// </summary>
        public string GetLogString(AiDifficultySettingFeature feature)
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine($"Feature: {feature}. Enabled: {IsFeatureTurnedOn(feature)}");

            foreach (AiDifficulty difficulty in _allDifficulties)
            {
                // Special case for this one
                if (feature == AiDifficultySettingFeature.extraStartingResources)
                {
                    // Example: with keys for Gold 5 and Wood 3 under Fair, this produces a "Fair:"
                    // line followed by "  Gold: 5  Wood: 3". The resources share one line,
                    // separated only by their two leading spaces, and a difficulty with no
                    // resource keys is left out entirely.
                    string line = $"{difficulty}:\n";
                    bool hasEntries = false;
                    foreach (ResourceType resourceType in _resourceTypeValues)
                    {
                        // GetCamelCaseForResource throws for any resource type missing from its
                        // switch, so adding a ResourceType without a case there makes this loop
                        // throw.
                        if (HasConfigValueForResource(feature, difficulty, resourceType))
                        {
                            line += $"  {resourceType}: {GetConfigValueForResource(feature, difficulty, resourceType, 0)}";
                            hasEntries = true;
                        }
                    }

                    if (hasEntries)
                    {
                        line += "\n";
                        result.Append(line);
                    }
                }
                else if (IsSupportedForLogging(feature, out object defaultValue) && HasConfigValueForDifficulty(feature, difficulty))
                {
                    object value = null;
                    // The boxed default selects the type argument T for TryGetValue, so the value
                    // is read as the same type the runtime getter uses. The string case covers the
                    // enum-backed features, which are logged as raw config text rather than
                    // parsed.
                    switch (defaultValue)
                    {
                        case float floatValue:
                            value = GetConfigValueForDifficulty(feature, difficulty, floatValue);
                            break;

                        case int intValue:
                            value = GetConfigValueForDifficulty(feature, difficulty, intValue);
                            break;

                        case string str:
                            value = GetConfigValueForDifficulty(feature, difficulty, str);
                            break;

                        case bool boolValue:
                            value = GetConfigValueForDifficulty(feature, difficulty, boolValue);
                            break;

                        default:
                            value = GetConfigValueForDifficulty(feature, difficulty, defaultValue);
                            break;
                    }

                    result.AppendLine($"{difficulty}: {value}");
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// 0 is returned both when the feature is off and when this difficulty has no key;
        /// GetMovementModifier follows the same pattern.
        /// </summary>
        public int GetViewRadiusModifier(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.viewRadiusModifier) ? GetConfigValueForDifficulty(AiDifficultySettingFeature.viewRadiusModifier, difficulty, 0) : 0;

        /// <summary>
        /// 1f is returned when the feature is off or the difficulty has no key; the troop
        /// production, troop cost and XP multipliers below follow the same pattern.
        /// </summary>
        public float GetIncomeMultiplier(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.incomeMultiplier) ? GetConfigValueForDifficulty(AiDifficultySettingFeature.incomeMultiplier, difficulty, 1f) : 1f;

        public float GetTroopProductionMultiplier(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.troopProductionMultiplier) ? GetConfigValueForDifficulty(AiDifficultySettingFeature.troopProductionMultiplier, difficulty, 1f) : 1f;

        public float GetTroopCostMultiplier(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.troopCostMultiplier) ? GetConfigValueForDifficulty(AiDifficultySettingFeature.troopCostMultiplier, difficulty, 1f) : 1f;

        public float GetXPMultiplier(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.wielderXPMultiplier) ? GetConfigValueForDifficulty(AiDifficultySettingFeature.wielderXPMultiplier, difficulty, 1f) : 1f;

        /// <summary>
        /// &amp;&amp; short-circuits, so no per-difficulty lookup happens when the feature is off.
        /// The result is false in that case and when no key exists.
        /// </summary>
        public bool HasExtraMarketplace(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.extraMarketplace) && GetConfigValueForDifficulty(AiDifficultySettingFeature.extraMarketplace, difficulty, false);

        /// <summary>
        /// Returns one entry per ResourceType, zero-filled first so the array is complete even when
        /// the feature is off.
        /// </summary>
        public Resource[] GetStartingResources(AiDifficulty difficulty)
        {
            var result = new Resource[_resourceTypeValues.Length];
            foreach (ResourceType type in _resourceTypeValues)
            {
                // Indexing by (int)type relies on ResourceType values running from 0 to Length-1
                // without gaps. Otherwise this throws IndexOutOfRangeException or leaves null
                // slots.
                result[(int)type] = new Resource(type, 0);
            }

            if (IsFeatureTurnedOn(AiDifficultySettingFeature.extraStartingResources))
            {
                foreach (ResourceType type in _resourceTypeValues)
                {
                    // Overwrites every amount, using 0 for any resource whose key is missing.
                    result[(int)type].Amount = GetConfigValueForResource(AiDifficultySettingFeature.extraStartingResources, difficulty, type, 0);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns int.MaxValue when the feature is off or the key is unset.
        /// </summary>
        public int GetCommanderRelativeLevelLimit(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.wielderRelativeLevelLimit) ? GetConfigValueForDifficulty(AiDifficultySettingFeature.wielderRelativeLevelLimit, difficulty, int.MaxValue) : int.MaxValue;

        /// <summary>
        /// Unlike the other getters, this one skips the enabled check and reads the per-difficulty
        /// key directly, falling back to false.
        /// </summary>
        public bool HasCappedRandomValues(AiDifficulty difficulty) => GetConfigValueForDifficulty(AiDifficultySettingFeature.cappedRandomValues, difficulty, false);

        /// <summary>
        /// The feature goes into the key with the enum member's own spelling, unlike the difficulty
        /// segment, which is lowered. A missing key counts as enabled.
        /// </summary>
        public bool IsFeatureTurnedOn(AiDifficultySettingFeature feature) => _gameConfig.TryGetValue<bool>($"aiDifficulties.{feature}.enabled", true);

        public int GetMovementModifier(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.movementModifier) ? GetConfigValueForDifficulty(AiDifficultySettingFeature.movementModifier, difficulty, 0) : 0;

        public AiDifficulty GetDefaultDifficulty()
        {
            // Enum.TryParse with ignoreCase true accepts any casing, so "FAIR" and "fair" both
            // give Fair. Unparsable text logs an error and falls back to Fair.
            var rawValue = _gameConfig.TryGetValue("aiDifficulties.default", AiDifficulty.Fair.ToString().ToLower());
            if (!Enum.TryParse(rawValue, true, out AiDifficulty difficulty))
            {
                UnityEngine.Debug.LogError($"Failed to parse config value:{rawValue} to {nameof(AiDifficulty)} enum. Setting value to {AiDifficulty.Fair}");
                difficulty = AiDifficulty.Fair;
            }

            return difficulty;
        }

        public CanBuildWallsType GetBuildWallsRestriction(AiDifficulty difficulty)
        {
            if (!IsFeatureTurnedOn(AiDifficultySettingFeature.canBuildWalls))
            {
                return CanBuildWallsType.always;
            }

            // Uses the same parse-with-fallback pattern as GetDefaultDifficulty: a disabled
            // feature, a missing key or unparsable text all end at always, and only the last logs
            // an error.
            var rawValue = GetConfigValueForDifficulty(AiDifficultySettingFeature.canBuildWalls, difficulty, CanBuildWallsType.always.ToString().ToLower());
            if (!Enum.TryParse(rawValue, true, out CanBuildWallsType wallRestriction))
            {
                UnityEngine.Debug.LogError($"Failed to parse config value:{rawValue} to {nameof(CanBuildWallsType)} enum. Setting value to {CanBuildWallsType.always}");
                wallRestriction = CanBuildWallsType.always;
            }

            return wallRestriction;
        }

        /// <summary>
        /// Returns true when the feature is off or the key is missing.
        /// </summary>
        public bool CanUpgradeTowers(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.canUpgradeTowers) ? GetConfigValueForDifficulty(AiDifficultySettingFeature.canUpgradeTowers, difficulty, true) : true;

        public BuyWielderRestrictionType GetBuyWielderRestriction(AiDifficulty difficulty)
        {
            if (!IsFeatureTurnedOn(AiDifficultySettingFeature.buyWielderRestriction))
            {
                return BuyWielderRestrictionType.unrestricted;
            }

            // Follows the same pattern as GetBuildWallsRestriction, with unrestricted as the
            // result for a disabled feature, a missing key or unparsable text.
            var rawValue = GetConfigValueForDifficulty(AiDifficultySettingFeature.buyWielderRestriction, difficulty, BuyWielderRestrictionType.unrestricted.ToString().ToLower());
            if (!Enum.TryParse(rawValue, true, out BuyWielderRestrictionType buyWielderRestriction))
            {
                UnityEngine.Debug.LogError($"Failed to parse config value:{rawValue} to {nameof(BuyWielderRestrictionType)} enum. Setting value to {BuyWielderRestrictionType.unrestricted}");
                buyWielderRestriction = BuyWielderRestrictionType.unrestricted;
            }

            return buyWielderRestriction;
        }

        /// <summary>
        /// Maps each loggable feature to the fallback its runtime getter uses, so the logged value
        /// matches what gameplay reads. extraStartingResources is handled before this is reached,
        /// and unlisted features return false.
        /// </summary>
        private bool IsSupportedForLogging(AiDifficultySettingFeature settingFeature, out object defaultValue)
        {
            switch (settingFeature)
            {
                case AiDifficultySettingFeature.incomeMultiplier:
                case AiDifficultySettingFeature.troopProductionMultiplier:
                case AiDifficultySettingFeature.troopCostMultiplier:
                case AiDifficultySettingFeature.wielderXPMultiplier:
                    defaultValue = 1f;
                    return true;

                case AiDifficultySettingFeature.wielderRelativeLevelLimit:
                case AiDifficultySettingFeature.buyResearchTierRestriction:
                    defaultValue = int.MaxValue;
                    return true;

                case AiDifficultySettingFeature.viewRadiusModifier:
                case AiDifficultySettingFeature.movementModifier:
                    defaultValue = 0;
                    return true;

                case AiDifficultySettingFeature.extraMarketplace:
                case AiDifficultySettingFeature.cappedRandomValues:
                    defaultValue = false;
                    return true;

                case AiDifficultySettingFeature.buyWielderRestriction:
                    defaultValue = BuyWielderRestrictionType.unrestricted.ToString().ToLower();
                    return true;

                case AiDifficultySettingFeature.canBuildWalls:
                    defaultValue = CanBuildWallsType.always.ToString().ToLower();
                    return true;

                case AiDifficultySettingFeature.canUpgradeTowers:
                    defaultValue = true;
                    return true;

                default:
                    defaultValue = false;
                    return false;
            }
        }

        private bool HasConfigValueForDifficulty(AiDifficultySettingFeature feature, AiDifficulty difficulty)
        {
            // Only logging uses this check, so log output reports explicit keys rather than
            // fallbacks.
            return _gameConfig.HasValue(GetKeyForDifficulty(feature, difficulty));
        }

        private T GetConfigValueForDifficulty<T>(AiDifficultySettingFeature feature, AiDifficulty difficulty, T defaultValue)
        {
            return _gameConfig.TryGetValue(GetKeyForDifficulty(feature, difficulty), defaultValue);
        }

        private bool HasConfigValueForResource(AiDifficultySettingFeature feature, AiDifficulty difficulty, ResourceType resourceType)
        {
            return _gameConfig.HasValue(GetKeyForResource(feature, difficulty, resourceType));
        }

        private T GetConfigValueForResource<T>(AiDifficultySettingFeature feature, AiDifficulty difficulty, ResourceType resourceType, T defaultValue)
        {
            return _gameConfig.TryGetValue(GetKeyForResource(feature, difficulty, resourceType), defaultValue);
        }

        private string GetKeyForDifficulty(AiDifficultySettingFeature feature, AiDifficulty difficulty)
        {
            // Example: incomeMultiplier at Fair gives aiDifficulties.incomeMultiplier.fair.
            return $"aiDifficulties.{feature}.{difficulty.ToString().ToLower()}";
        }

        private string GetKeyForResource(AiDifficultySettingFeature feature, AiDifficulty difficulty, ResourceType resourceType)
        {
            // Example: extraStartingResources at Fair for AncientAmber gives
            // aiDifficulties.extraStartingResources.fair.ancientAmber.
            return GetKeyForDifficulty(feature, difficulty) + "." + GetCamelCaseForResource(resourceType);
        }

        /// <summary>
        /// The int.MaxValue fallback matches the buyResearchTierRestriction default in
        /// IsSupportedForLogging.
        /// </summary>
        public int GetMaxResearchTierForDifficulty(AiDifficulty difficulty) => IsFeatureTurnedOn(AiDifficultySettingFeature.buyResearchTierRestriction) ? GetConfigValueForDifficulty(AiDifficultySettingFeature.buyResearchTierRestriction, difficulty, int.MaxValue) : int.MaxValue;

        /// <summary>
        /// configs keys are in camel case, but our enum values aren't. This function makes the conversion
        /// </summary>
        private string GetCamelCaseForResource(ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Gold:
                case ResourceType.Wood:
                case ResourceType.Stone:
                    // Single-word names only need lowering, so Gold becomes gold.
                    return resourceType.ToString().ToLower();

                case ResourceType.AncientAmber: return "ancientAmber";
                // Glimmerweave maps to glimmerWeave with a capital W, so this is not a plain
                // lowering of the first letter.
                case ResourceType.Glimmerweave: return "glimmerWeave";
                case ResourceType.CelestialOre: return "celestialOre";
                // Any other ResourceType throws here, which reaches GetStartingResources when the
                // feature is on and the extraStartingResources log block.
                default: throw new ArgumentOutOfRangeException("resourceType", resourceType, null);
            }
        }
    }
}
