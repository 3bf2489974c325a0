namespace Fennelia.Cartography.Ranged
{
}
