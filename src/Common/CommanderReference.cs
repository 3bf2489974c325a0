/*
 * Identifies a commander by name alone. The value can be built from a plain name, from a commander
 * definition's unique name or from a neutral commander type, and Random is a reserved name.
 * Equality and hashing both go by the name, and the attribute carries two display flags that
 * default to on.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common
{
    [Serializable]
    public struct CommanderReference
    {
        public static CommanderReference Random => new CommanderReference("Random");
        public string Name;

        public CommanderReference(string name)
        {
            this.Name = name;
        }

        public CommanderReference(ICommanderDefinition definition)
        {
            Name = definition.UniqueName;
        }

        public CommanderReference(NeutralCommanderTypes neutralType)
        {
            Name = neutralType.ToString();
        }

        public static bool operator !=(CommanderReference a, CommanderReference b)
        {
            return !a.Equals(b);
        }

        public static bool operator ==(CommanderReference a, CommanderReference b)
        {
            return a.Equals(b);
        }

        /// <summary>
        /// A null name and an empty name count as equal to each other. Otherwise the comparison is
        /// an ordinal, case-sensitive string match, and an empty name on this side never matches a
        /// non-empty one.
        /// </summary>
        public bool Equals(CommanderReference other)
        {
            if (string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(other.Name))
            {
                return true;
            }

            return !string.IsNullOrEmpty(Name) && Name.Equals(other.Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Only another boxed CommanderReference can be equal; an object of any other type
            // returns false.
            return obj.GetType() == GetType() && Equals((CommanderReference)obj);
        }

        public override int GetHashCode()
        {
            return (Name != null ? Name.GetHashCode() : 0);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class CommanderReferenceAttribute : System.Attribute
    {
        public bool ShowRandom = true;
        public bool ShowNeutral = true;
    }
}
