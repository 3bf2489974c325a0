// Stand-in for the text library's TextMeshProUGUI (TMPro): text on a UI canvas, holds values and draws nothing.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
