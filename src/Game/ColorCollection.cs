using System;
using UnityEngine;

/// <summary>
/// The colours of a team, faction or menu theme: the main colour, the one that goes with it and a
/// dark shade. It lives in the global namespace, where every user (some name it as
/// global::ColorCollection) finds it.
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
