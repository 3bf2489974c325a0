namespace Fennelia.Cartography
{
    /// <summary>
    /// The map layer a value update writes to. Layers up to Themes are ground layers; Blocking and
    /// Missions only mark tiles and write no layer. Some layers are known by two names.
    /// </summary>
    public enum CartographyValueType
    {
        Type = 0,
        CustomType = 1,
        Elevation = 2,
        Theme = 3,
        Themes = Theme,
        Faction = 4,
        Water = 5,
        Decoration = 6,
        StandaloneDecoration = 7,
        StandAloneDecoration = StandaloneDecoration,
        Effect = 8,
        ParticleNode = Effect,
        Road = 9,
        Roads = Road,
        Bridge = 10,
        Variation = 11,
        Blocking = 12,
        Missions = 13
    }
}
