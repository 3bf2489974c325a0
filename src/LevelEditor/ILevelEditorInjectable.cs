namespace SongsOfConquest.LevelEditor
{
    /// <summary>
    /// Marks an object of the level editor that gets its dependencies injected when the editor
    /// places it.
    /// </summary>
    public interface ILevelEditorInjectable
    {
    }
}
