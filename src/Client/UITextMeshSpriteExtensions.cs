/*
 * Extension methods that append a resource icon to an IUITextMesh in place. Each one reads the
 * current Text, passes it to the UITextMeshExtensions string helper of the same name, and assigns
 * the returned string back to Text, so the text is changed through its setter.
 */
namespace SongsOfConquest.Client
{
    /// <summary>Appends inline icons to the text of a UI text.</summary>
    public static class UITextMeshSpriteExtensions
    {
        public static void AppendGoldSprite(this IUITextMesh tm) => tm.Text = UITextMeshExtensions.AppendGoldSprite(tm.Text);
        public static void AppendWoodSprite(this IUITextMesh tm) => tm.Text = UITextMeshExtensions.AppendWoodSprite(tm.Text);
        public static void AppendStoneSprite(this IUITextMesh tm) => tm.Text = UITextMeshExtensions.AppendStoneSprite(tm.Text);
        public static void AppendAncientAmberSprite(this IUITextMesh tm) => tm.Text = UITextMeshExtensions.AppendAncientAmberSprite(tm.Text);
        public static void AppendGlimmerweaveSprite(this IUITextMesh tm) => tm.Text = UITextMeshExtensions.AppendGlimmerweaveSprite(tm.Text);
        public static void AppendCelestialOreSprite(this IUITextMesh tm) => tm.Text = UITextMeshExtensions.AppendCelestialOreSprite(tm.Text);
    }
}
