/*
 * Settings asset that maps tint shape and texture enums to sprites and materials, and writes one
 * entity's tint data onto a sprite renderer. Setup overwrites the renderer's sprite, shadow mode,
 * rotation, scale, color, material, sorting order and layer in one pass.
 */
using System;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    [CreateAssetMenu(menuName = "Fennelia/Settings/Color Tint Settings")]
    public class ColorTintSettings : ScriptableObject
    {
        [Header("Shapes")]
        [SerializeField] private Sprite _sprite1;
        [SerializeField] private Sprite _sprite2;
        [SerializeField] private Sprite _sprite3;
        [SerializeField] private Sprite _sprite4;

        [Header("Textures")]
        [SerializeField] private Material _noTextureMaterial;
        [SerializeField] private Material _canopyTextureMaterial;

        public void Setup(SpriteRenderer renderer, ColorTintComponentOverridableData overridableData)
        {
            renderer.sprite = GetSprite(overridableData.Shape);
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // The 90 degrees about X lay the sprite flat, and the data's Rotation turns it about
            // the vertical axis.
            renderer.transform.rotation = Quaternion.Euler(90, overridableData.Rotation, 0);
            // Only X and Y come from the data; Z stays at 1.
            renderer.transform.localScale = new Vector3(overridableData.Scale.x, overridableData.Scale.y, 1f);
            // The color vector's x, y, z and w become red, green, blue and alpha.
            renderer.color = new Color(overridableData.Color.x, overridableData.Color.y, overridableData.Color.z, overridableData.Color.w);
            renderer.material = GetMaterial(overridableData.Texture);
            renderer.sortingOrder = overridableData.SortOrder;
            renderer.gameObject.layer = LayerMask.NameToLayer("Lightmap");
        }

        /// <summary>
        /// Each shape maps to one serialized sprite. Any other value throws, so a new enum member
        /// needs both a case here and a sprite field.
        /// </summary>
        private Sprite GetSprite(ColorTintComponent.Shape shape)
        {
            switch (shape)
            {
                case ColorTintComponent.Shape.One:
                    return _sprite1;
                case ColorTintComponent.Shape.Two:
                    return _sprite2;
                case ColorTintComponent.Shape.Three:
                    return _sprite3;
                case ColorTintComponent.Shape.Four:
                    return _sprite4;
                default:
                    throw new NotImplementedException($"Missing implementation for {shape}");
            }
        }

        /// <summary>
        /// Same scheme as GetSprite: None and Canopy each map to one material, and any other value
        /// throws.
        /// </summary>
        private Material GetMaterial(ColorTintComponent.Texture texture)
        {
            switch (texture)
            {
                case ColorTintComponent.Texture.None:
                    return _noTextureMaterial;
                case ColorTintComponent.Texture.Canopy:
                    return _canopyTextureMaterial;
                default:
                    throw new NotImplementedException($"Missing implementation for {texture}");
            }
        }
    }
}
