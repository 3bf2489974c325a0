namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    /// <summary>
    /// Map entity textures used as icons of building options; each value is the matching AI
    /// debugger icon code.
    /// </summary>
    public enum UiTexture : byte
    {
        MapEntityIconArchitectureAntPile = AiDebuggerIcon.build,
        MapEntityIconTowerWatchtower = AiDebuggerIcon.levelupBuilding,
    }
}
