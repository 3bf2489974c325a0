using System;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// A menu colour theme as set up in the menu settings.
    /// </summary>
    [Serializable]
    public class ColorCollectionDefinition
    {
        public ColorCollection Collection = new ColorCollection();
    }
}
