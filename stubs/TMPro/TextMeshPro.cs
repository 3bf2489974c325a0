// Stand-in for the text library's TextMeshPro (TMPro): text placed in the world, holds values and draws nothing.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
