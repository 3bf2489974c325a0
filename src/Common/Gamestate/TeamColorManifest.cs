/*
 * A Zenject installer that samples sixteen team colour sets from a texture at install time and
 * binds them to a private Manifest exposed as ITeamColorManifest. Each team's colours come from
 * one horizontal band of the texture, read at three x positions: primary, complementary and dark.
 * The manifest hands out colours by index, treats the last entry as neutral, and asks the add-on
 * manager which team colours are owned, which is why the add-on bindings are installed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Addons;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Common.Gamestate
{
    public class TeamColorManifest : ScriptableObjectInstaller<TeamColorManifest>
    {
        [SerializeField][FormerlySerializedAs("_normalSamplePoint")]
        private float _primarySamplePoint = 0.75f;
        [SerializeField][FormerlySerializedAs("_brightSamplePoint")]
        private float _complementarySamplePoint = 1.0f;
        [SerializeField]
        private float _darkSamplePoint = 0.5f;
        [SerializeField]
        private Texture2D _sampleTexture;

        public override void InstallBindings()
        {
            // The count of 16 must match the divisor in SampleColor, because each index reads its
            // own sixteenth of the texture height.
            ColorCollection[] colors = new ColorCollection[16];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = SampleColor(i);
            }

            // The array is injected only into Manifest, so other classes asking for
            // ColorCollection[] do not receive it.
            Container.Bind<ColorCollection[]>().FromInstance(colors).AsSingle()
                .WhenInjectedInto<Manifest>();

            Container.Bind<ITeamColorManifest>().To<Manifest>()
                .AsSingle();
            // The manifest asks which add-ons are owned.
            AddonInstaller.Install(Container);
        }

        private ColorCollection SampleColor(int team)
        {
            // Picks the middle of each band: team 0 gives y = 0.03125 and team 15 gives y =
            // 0.96875.
            float offset = 1f / 16;
            float y = offset * team + offset / 2;
            return new ColorCollection(
                SampleTexture(_primarySamplePoint, y),
                SampleTexture(_complementarySamplePoint, y),
                SampleTexture(_darkSamplePoint, y));
        }

        /// <summary>
        /// Normalized coordinates are scaled to pixels and truncated. An x of 1.0 lands one pixel
        /// past the last column, which Unity's GetPixel resolves according to the texture's wrap
        /// mode.
        /// </summary>
        private Color SampleTexture(float x, float y) =>
            _sampleTexture.GetPixel((int)(x * _sampleTexture.width), (int)(y * _sampleTexture.height));

        private class Manifest : ITeamColorManifest
        {
            private ColorCollection[] _colors;
            private readonly IAddonManager _addonManager;

            public Manifest(ColorCollection[] colors, IAddonManager addonManager)
            {
                _colors = colors;
                _addonManager = addonManager;
            }

            /// <summary>
            /// The last entry, index 15 with the sixteen colours installed above.
            /// </summary>
            public ColorCollection NeutralColor => _colors[_colors.Length - 1];

            public ColorCollection GetTeamColor(int index) => _colors[index];

            public int Count => _colors.Length;

            public int[] GetOwnedTeamColors()
            {
                // Starts from every TeamColor value, drops Default and Neutral, and also drops
                // Pink and Black unless the Chaotic Coalition add-on is owned.
                var allValues = ((TeamColor[])Enum.GetValues(typeof(TeamColor))).ToList();
                allValues.Remove(TeamColor.Default);
                allValues.Remove(TeamColor.Neutral);

                if (!_addonManager.OwnsAddons(Addon.ChaoticCoalition))
                {
                    allValues.Remove(TeamColor.Pink);
                    allValues.Remove(TeamColor.Black);
                }
                
                // Each enum value is shifted down by one, so a TeamColor of 3 is returned as 2.
                return allValues.Select(x => (int)x - 1).ToArray();
            }
        }
    }
}
