using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.View.Misc
{
    /// <summary>
    /// Recolours the graphics of its object with a colour collection: the main colour, the
    /// complementary colour and the dark colour, each to the graphics set for it.
    /// </summary>
    public class Recolor : MonoBehaviour
    {
        [SerializeField] private Graphic[] _primary = new Graphic[0];
        [SerializeField] private Graphic[] _complementary = new Graphic[0];
        [SerializeField] private Graphic[] _dark = new Graphic[0];

        public ColorCollection Colors { get; private set; }

        public void SetColors(ColorCollection colors)
        {
            Colors = colors;
            if (colors == null)
            {
                return;
            }
            Apply(_primary, colors.Primary);
            Apply(_complementary, colors.Complementary);
            Apply(_dark, colors.Dark);
        }

        private static void Apply(Graphic[] graphics, Color color)
        {
            foreach (var graphic in graphics)
            {
                if (graphic != null)
                {
                    graphic.color = color;
                }
            }
        }
    }
}
