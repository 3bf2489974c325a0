/*
 * Serializable mapping from MenuColor values to color collections set in the inspector. Get
 * returns the configured collection for red, green, blue or orange, and a new ColorCollection for
 * any other value.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    [Serializable]
    public class MenuColorCollection : IMenuColorCollection
    {
        [SerializeField] private ColorCollectionDefinition _red;
        [SerializeField] private ColorCollectionDefinition _green;
        [SerializeField] private ColorCollectionDefinition _blue;
        [SerializeField] private ColorCollectionDefinition _orange;

        public ColorCollection Get(MenuColor color)
        {
            switch (color)
            {
                case MenuColor.Red:
                    return _red.Collection;
                case MenuColor.Green:
                    return _green.Collection;
                case MenuColor.Blue:
                    return _blue.Collection;
                case MenuColor.Orange:
                    return _orange.Collection;
                // Unlisted values get a new default-constructed collection rather than null.
                default:
                    return new ColorCollection();
            }
        }
    }
}
