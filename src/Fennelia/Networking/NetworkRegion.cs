namespace Fennelia.Networking
{
    /// <summary>
    /// Region of the online service a game is hosted in. The numeric value is part of join
    /// codes, so values must not change.
    /// </summary>
    public enum NetworkRegion
    {
        Auto = 0,
        Europe = 1,
        NorthAmerica = 2,
        SouthAmerica = 3,
        Asia = 4,
        Japan = 5,
        SouthKorea = 6,
        China = 7,
        Russia = 8
    }
}
