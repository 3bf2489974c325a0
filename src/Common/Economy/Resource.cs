/*
 * Models an amount of one resource type that clamps on assignment and tracks total gains, plus
 * helpers for formatting and conversion. Setting Amount clamps it to zero through the maximum,
 * which comes from the game config when an instance exists. Each increase is added to
 * AllTimeAmount. Normalized value multiplies the amount by an exchange rate taken from the config
 * or from built-in defaults. The extension classes format amounts, map types to localization keys,
 * test for exotic types and give buy and sell rates by level.
 */
using System.Linq;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Fennelia.GameConfig;

namespace SongsOfConquest.Common.Economy
{
    [System.Serializable]
    public class Resource
    {
        public ResourceType Type;
        [SerializeField] private int _amount;

        /// <summary>
        /// IsExotic checks membership in this array.
        /// </summary>
        public static ResourceType[] exoticResourceTypes = new ResourceType[] {
            ResourceType.AncientAmber,
            ResourceType.CelestialOre,
            ResourceType.Glimmerweave
        };

        [SerializeField] private int _allTimeAmount;

        public int Amount
        {
            get => _amount;
            set
            {
                // Without a config, setting Stone to 12000 gives 9999, and setting it to -5 gives
                // 0.
                int finalAmount = Mathf.Min(GetMaxAmount(), Mathf.Max(0, value));

                int delta = finalAmount - _amount;
                // Only increases count: a total of 100 stays the same when the amount drops to 40,
                // then becomes 130 when it rises to 70.
                if (delta > 0)
                {
                    _allTimeAmount += delta;
                }
                _amount = finalAmount;
            }
        }
        public int AllTimeAmount => _allTimeAmount;


        public Resource() { }

        public Resource(ResourceType type, int amount)
        {
            Type = type;
            Amount = amount;
            // This replaces the total that the setter just accumulated, so it equals the amount
            // passed in, even when Amount was clamped.
            _allTimeAmount = amount;
        }

        public Resource(ResourceType type, int amount, int allTimeAmount)
        {
            Type = type;
            Amount = amount;
            // The given all-time value replaces whatever the setter accumulated.
            _allTimeAmount = allTimeAmount;
        }

        public Resource Copy()
        {
            // Fields are copied directly, which bypasses clamping and all-time counting.
            Resource copy = new Resource();
            copy.Type = Type;
            copy._amount = _amount;
            copy._allTimeAmount = _allTimeAmount;
            return copy;
        }

        // Returns something like "<color> 15 coins"
        public string ToLocalizedString(ILocalizationHandler lh, bool addResourceIcon = true, bool addAmountToString = true)
        {
            const string key = "Common/Resource";
            if (addAmountToString)
            {
                // With an icon, the type-specific formatter is used; otherwise the plain number is
                // used, and the plural form follows Amount, for example under the key
                // "Common/Resource/Wood".
                string amountString = addResourceIcon ? this.ToFormattedString() + " " : $"{Amount} ";
                return amountString + lh.GetPluralText($"{key}/{Type}", Amount);
            }
            else
            {
                // Without an amount, only the generic plural text for the type is returned.
                return lh.GetPluralTextGeneric($"{key}/{Type}");
            }
        }

        public int GetMaxAmount()
        {
            if (GameConfigSingleton.HasInstance)
            {
                return GameConfigSingleton.Instance.GetMaximumResources(Type);
            }
            // Without a config, the maximum is 9999999 for Gold and 9999 for every other type.
            return GetDefault();
            int GetDefault() => Type == ResourceType.Gold ? 9999999 : 9999;
        }

        // Determines how much this resource is worth compared to basic resources
        // This is useful for objectifying complicated situations
        public int GetNormalizedValue()
        {
            return GetNormalizedResourceValue(Type, Amount);
        }

        public static int GetNormalizedResourceValue(ResourceType type, int amount)
        {
            int exchangeRate = GameConfigSingleton.HasInstance ? GameConfigSingleton.Instance.GetExchangeRate(type) : GetDefault();
            // The default rates give 3 Wood a value of 300 and 2 AncientAmber a value of 700.
            int GetDefault() => type == ResourceType.Gold ? 1 : type.IsExotic() ? 350 : 100;
            return amount * exchangeRate;
        }

        public static string exoticLanguageKey => "Common/Resource/Exotic";
    }

    public static class ResourceExtensions
    {
        public static string ToFormattedString(this Resource resource)
        {
            // Types that are not listed fall back to a plain text dump rather than a formatted
            // amount.
            return resource.Type switch
            {
                ResourceType.Gold => resource.Amount.FormatGold(),
                ResourceType.Stone => resource.Amount.FormatStone(),
                ResourceType.Wood => resource.Amount.FormatWood(),
                ResourceType.AncientAmber => resource.Amount.FormatAncientAmber(),
                ResourceType.Glimmerweave => resource.Amount.FormatGlimmerweave(),
                ResourceType.CelestialOre => resource.Amount.FormatCelestialOre(),
                _ => $"Resource. Type: {resource.Type}. Amount: {resource.Amount}",
            };
        }

        public static string GetLocalizationKey(this Resource resource)
        {
            // Types that are not listed return that same text dump instead of a localization key.
            return resource.Type switch
            {
                ResourceType.Gold => "Common/Resource/Gold",
                ResourceType.Stone => "Common/Resource/Stone",
                ResourceType.Wood => "Common/Resource/Wood",
                ResourceType.AncientAmber => "Common/Resource/AncientAmber",
                ResourceType.Glimmerweave => "Common/Resource/Glimmerweave",
                ResourceType.CelestialOre => "Common/Resource/CelestialOre",
                _ => $"Resource. Type: {resource.Type}. Amount: {resource.Amount}",
            };
        }

        public static bool IsExotic(this ResourceType type) => Resource.exoticResourceTypes.Contains(type);
    }

    public static class ResourceTypeExtensions
    {
        /// <summary>
        /// Levels 1 through 4 select a rate, and any other level, including 0 or a negative one,
        /// uses the last rate; Wood and Stone have their own table.
        /// </summary>
        public static int PurchaseConversion(this ResourceType toPurchase, int conversionRateLevel = 1)
        {
            switch (toPurchase)
            {
                case ResourceType.Wood:
                case ResourceType.Stone:
                    switch (conversionRateLevel)
                    {
                        case 1: return 350;
                        case 2: return 300;
                        case 3: return 250;
                        case 4: return 200;
                        default: return 150;
                    }

                default:
                    switch (conversionRateLevel)
                    {
                        case 1: return 1000;
                        case 2: return 700;
                        case 3: return 500;
                        case 4: return 400;
                        default: return 350;
                    }
            }
        }

        /// <summary>
        /// Like PurchaseConversion, levels outside 1 through 4 use the last rate, and here the
        /// rates rise with the level.
        /// </summary>
        public static int SellConversion(this ResourceType toSell, int conversionRateLevel = 1)
        {
            switch (toSell)
            {
                case ResourceType.Wood:
                case ResourceType.Stone:
                    switch (conversionRateLevel)
                    {
                        case 1: return 50;
                        case 2: return 75;
                        case 3: return 100;
                        case 4: return 125;
                        default: return 150;
                    }

                default:
                    switch (conversionRateLevel)
                    {
                        case 1: return 150;
                        case 2: return 200;
                        case 3: return 250;
                        case 4: return 300;
                        default: return 350;
                    }
            }
        }
    }
}
