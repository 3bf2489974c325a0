namespace Fennelia.Cartography.Regions
{
}
