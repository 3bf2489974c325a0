using System;
using System.Linq;
using SongsOfConquest;
using Newtonsoft.Json;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Base container for state data uploaded to analytics
    /// </summary>
    [Serializable]
    public abstract class AnalyticsState : IAnalyticsContainer
    {
        /// <summary>
        /// Key identifier for the state
        /// </summary>
        public abstract string key { get; }
    }

    /// <summary>
    /// Base container for event data uploaded to analytics
    /// </summary>
    [Serializable]
    public abstract class AnalyticsEvent : IAnalyticsContainer
    {
        /// <summary>
        /// Key identifier for the event
        /// </summary>
        public abstract string key { get; }
    }

    /// <summary>
    /// Property to show info about a analytics event field
    /// </summary>
    public class AnalyticsInfoAttribute : PropertyAttribute
    {
        public readonly string defaultValue;
        /// <summary>
        /// Joins the example values with commas, e.g. (10000) gives "10000".
        /// </summary>
        public AnalyticsInfoAttribute(params object[] objects)
        {
            defaultValue = string.Join(", ", objects);
        }

        /// <summary>
        /// For enums, the example lists the enum's names; a non-enum type leaves defaultValue null.
        /// </summary>
        public AnalyticsInfoAttribute(Type type)
        {
            if (type.IsEnum)
            {
                var enumNames = Enum.GetNames(type);
                // Enums with more than 16 names are trimmed to a random 16, then sorted so the
                // shown list reads alphabetically.
                if (enumNames.Length > 16)
                {
                    enumNames.Shuffle();
                    enumNames = enumNames.Take(16).ToArray();
                }
                Array.Sort(enumNames);
                defaultValue = string.Join(", ", enumNames);
            }
        }
    }

    /// <summary>
    /// Attribute to give extra info about what analytic data is
    /// </summary>
    public class AnalyticsCommentAttribute : Attribute
    {
        public readonly string comment;

        public AnalyticsCommentAttribute(string comment)
        {
            this.comment = comment;
        }

        /// <summary>
        /// Will return the analytics comment value if type has the needed attribute, returns NULL otherwise
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetCommentFromClass(Type type)
        {
            // Inherited attributes are included; returns the first found, or null when the type
            // has none.
            return type.GetCustomAttributes(typeof(AnalyticsCommentAttribute), true).FirstOrDefault() is AnalyticsCommentAttribute att ? att.comment : null;
        }
    }

    /// <summary>
    /// A container for various resources, used in player data
    /// </summary>
    [Serializable]
    public struct AnalyticsCost
    {
        [AnalyticsCommentAttribute("The amount of gold")]
        [AnalyticsInfo(10000)] public int gold;

        [AnalyticsCommentAttribute("The amount of stone")]
        [AnalyticsInfo(10)] public int stone;

        [AnalyticsCommentAttribute("The amount of wood")]
        [AnalyticsInfo(10)] public int wood;

        [AnalyticsCommentAttribute("The amount of the exotic resource glimmerweave")]
        [AnalyticsInfo(5)] public int glimmerweave;
        
        [AnalyticsCommentAttribute("The amount of the exotic resource ancient amber")]
        [AnalyticsInfo(5)] public int ancient_amber;
        
        [AnalyticsCommentAttribute("The amount of the exotic resource celestial ore")]
        [AnalyticsInfo(5)] public int celestial_ore;

        /// <summary>
        /// Copies only these six resource types from the cost; any other resource is not carried
        /// over.
        /// </summary>
        public AnalyticsCost(Cost cost)
        {
            gold = cost.GetAmount(ResourceType.Gold);
            stone = cost.GetAmount(ResourceType.Stone);
            wood = cost.GetAmount(ResourceType.Wood);
            glimmerweave = cost.GetAmount(ResourceType.Glimmerweave);
            ancient_amber = cost.GetAmount(ResourceType.AncientAmber);
            celestial_ore = cost.GetAmount(ResourceType.CelestialOre);
        }
    }
}
