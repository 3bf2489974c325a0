using System;
using UnityEngine;

/// <summary>
/// The colours of a team, faction or menu theme.
/// </summary>
[Serializable]
public class ColorCollection
{
    public Color Primary = Color.white;
    public Color Complementary = Color.white;
    public Color Dark = Color.black;

    public ColorCollection()
    {
    }

    public ColorCollection(Color primary, Color complementary, Color dark)
    {
        Primary = primary;
        Complementary = complementary;
        Dark = dark;
    }
}
