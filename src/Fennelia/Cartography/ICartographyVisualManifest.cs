/*
 * Sets out the visual side of cartography manifests, pairing each data interface with a visual one
 * that extends it. Decorations gain sound, colour and brushes; roads gain dirt and cobblestone
 * textures; themes gain names, content profile, brushes and a minimap texture; types gain effect
 * key, colour, textures and brushes; water gains surface textures and brushes.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Fennelia.Cartography
{
    /// <summary>
    /// This interface has been designed to support ICartographyManifest with the appropriate methods for a game-side
    /// cartography manifest.
    /// </summary>
    public interface ICartographyVisualManifest
    {
        IThemeVisualManifest[] AllThemes { get; }
        IThemeVisualManifest GetTheme(int index);
        BrushSet GetEffectBrush(int index);
        BrushSet GetBridgeBrush(int index);
        BrushSet GetStandaloneDecorationBrush(int index);
        void RebuildTextureArrays();
        ChunkBrush[] GetPermanentChunkBrushes();
        WorldBrush[] GetPermanentWorldBrushes();
        int maxThemeCount { get; }
        ITypeVisualManifest[] CustomTypes { get; }
    }

    public interface IDecorationManifest
    {
        bool ShowInEditor { get; }
        float TravelCost { get; }
    }

    public interface IDecorationVisualManifest : IDecorationManifest
    {
        string SoundKey { get; }
        Color AverageColor { get; }
        TileBrush[] TileBrushes { get; }
        ChunkBrush[] ChunkBrushes { get; }
        WorldBrush[] WorldBrushes { get; }
    }

    public interface IRoadVisualManifest : IRoadManifest
    {
        Texture2D DirtTexture { get; }
        Texture2D DirtEffect { get; }
        Texture2D CobblestoneTexture { get; }
        Texture2D CobblestoneEffect { get; }
    }

    public interface IThemeManifest
    {
        IWaterManifest Water { get; }
        ITypeManifest[] AllTypes { get; }
        /// <summary>
        /// GetType(int) differs in parameters from object.GetType(), so it overloads rather than
        /// clashes.
        /// </summary>
        ITypeManifest GetType(int index);
        IRoadManifest Roads { get; }
        IDecorationManifest GetDecoration(int decoration);
    }

    public interface IThemeVisualManifest : IThemeManifest
    {
        ContentProfileType ContentProfile { get; }
        string Name { get; }
        string NameKey { get; }
        /// <summary>
        /// new hides the IThemeManifest member of the same name, so a call through an
        /// IThemeManifest reference reaches the base one. Since the return types differ, an
        /// implementing class must supply both, at least one by explicit implementation.
        /// </summary>
        new IWaterVisualManifest Water { get; }
        new ITypeVisualManifest[] AllTypes { get; }
        new ITypeVisualManifest GetType(int index);
        new IRoadVisualManifest Roads { get; }
        new IDecorationVisualManifest GetDecoration(int decoration);
        ChunkBrush[] ChunkBrushes { get; }
        WorldBrush[] WorldBrushes { get; }
        string GetSoundKey(int index);
        Texture2D MinimapTexture { get; }
    }

    public interface ITypeManifest
    {
        float TravelCost { get; }
        Sky.ISkyColor SkyColor { get; }
    }

    /// <summary>
    /// Main and cliff textures, each with an effect texture; FormerlySerializedAs lets data saved
    /// under the names effect or background load into mainEffect.
    /// </summary>
    [Serializable]
    public struct TypeTextureSet
    {
        public Texture2D main;
        [FormerlySerializedAs("effect")] [FormerlySerializedAs("background")] public Texture2D mainEffect;
        public Texture2D cliff;
        public Texture2D cliffEffect;
    }

    public interface ITypeVisualManifest : ITypeManifest
    {
        string SpecialEffectKey { get; }
        Color AverageColor { get; }
        TypeTextureSet Textures { get; }
        TileBrush[] TileBrushes { get; }
        ChunkBrush[] ChunkBrushes { get; }
        WorldBrush[] WorldBrushes { get; }
    }

    public interface IWaterVisualManifest : IWaterManifest
    {
        Texture2D ShallowSurfaceTexture { get; }
        Texture2D DeepSurfaceTexture { get; }
        BrushSet Brushes { get; }
    }
}
