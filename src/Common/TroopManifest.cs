/*
 * Zenject installer asset that hands its three serialized replacement-material arrays to
 * TroopManifestInstance and registers that class as the single implementation of all its
 * interfaces. Each array is bound under a TroopReplacementMaterialType id, and the constructor's
 * Inject ids use that id to pick the matching array.
 */
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Common
{
    [CreateAssetMenu(fileName = "TroopManifest", menuName = "Commanders/Troop Manifest")]
    public class TroopManifest : ScriptableObjectInstaller<TroopManifest>
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under the name _replacementMaterials still load
        /// into this field.
        /// </summary>
        [FormerlySerializedAs("_replacementMaterials")][SerializeField] UISpriteAnimator.ReplacementMaterial[] _defaultReplacementMaterials;
        [SerializeField] UISpriteAnimator.ReplacementMaterial[] _silhouetteReplacementMaterials;
        [SerializeField] UISpriteAnimator.ReplacementMaterial[] _disabledReplacementMaterials;

        public override void InstallBindings()
        {
            // WhenInjectedInto limits these bindings to TroopManifestInstance, so other classes
            // cannot receive the arrays.
            Container.BindInstance(_defaultReplacementMaterials)
                .WithId(TroopReplacementMaterialType.Default).AsCached()
                .WhenInjectedInto<TroopManifestInstance>();
            Container.BindInstance(_silhouetteReplacementMaterials)
                .WithId(TroopReplacementMaterialType.Silhouette)
                .AsCached()
                .WhenInjectedInto<TroopManifestInstance>();
            Container.BindInstance(_disabledReplacementMaterials)
                .WithId(TroopReplacementMaterialType.Disabled)
                .AsCached()
                .WhenInjectedInto<TroopManifestInstance>();
            Container.BindInterfacesTo<TroopManifestInstance>().AsSingle();

        }
    }
}
