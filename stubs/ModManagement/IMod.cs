// Stand-in for the mod-management library's mod: the files only pass it around (a built-in campaign has none).
namespace ModManagement
{
    public interface IMod
    {
    }
}
