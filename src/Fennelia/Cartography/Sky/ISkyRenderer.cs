/*
 * A marker interface with no members; SkyRenderer implements it.
 */
namespace Fennelia.Cartography.Sky
{
    public interface ISkyRenderer
    {
    }
}
