/*
 * Quality levels ordered from lowest to highest, numbered zero to three.
 */
namespace Fennelia.Cartography.Rendering
{
    public enum CartographyQuality
    {
        VeryLow = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }
}
