namespace Fennelia.Cartography.Serialization
{
}
