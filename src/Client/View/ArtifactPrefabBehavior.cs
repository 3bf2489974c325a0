/*
 * Spawns an artifact's model under a map entity's view once Zenject has injected the entity, the
 * artifact lookup and the facade. The artifact type comes from pickup data resolved through the
 * facade, or else directly from IsArtifact data. The matching prefab is then instantiated as a
 * child, and the parent ObjectRaycasterBehavior is refreshed. A missing entity, unsupported data
 * or a missing prefab logs a warning and stops without spawning anything.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View
{
    public class ArtifactPrefabBehavior : MonoBehaviour
    {
        [Inject]
        private IMapEntity _mapEntity;

        [Inject] 
        private IArtifactLookup _lookup;

        [Inject] 
        private ICommonAdventureFacade _facade;

        /// <summary>
        /// The [Inject] attribute on this method makes Zenject call it after field injection, so
        /// all three fields are set when it runs.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            if (_mapEntity == null)
            {
                Debug.LogWarning($"A null map entity was found (probably from the fog of war cache). This artifact will not be viewed.", gameObject);
                return;
            }

            // Either branch below fills in the reference, and only its type is used afterwards.
            ArtifactReference reference = new ArtifactReference();
            
            ArtifactPickupComponentOverridableData pickupData = _mapEntity.GetComponentOverridableData<ArtifactPickupComponentOverridableData>();
            if (pickupData != null)
            {
                // Pickup data resolves the artifact through the facade; blueprints carrying only
                // IsArtifact data use their artifact type directly.
                reference = pickupData.GetReferenceForArtifact(_facade);
            }
            else
            {
                IsArtifactComponentOverridableData isArtifactData = _mapEntity.GetComponentOverridableData<IsArtifactComponentOverridableData>();

                if (isArtifactData == null)
                {
                    Debug.LogWarning($"An {nameof(ArtifactPrefabBehavior)} have been created for a blueprint that does not support it!");
                    return;
                }
                
                reference.type = isArtifactData.Artifact;
            }

            GameObject artifact = _lookup.GetPrefab(reference.type);
            if (artifact == null)
            {
                LogWarning(reference.type);
                return;
            }

            // Parenting to this transform places the model under the entity's view.
            Instantiate(artifact, transform);
            
            // Called after instantiating, so the refresh includes the new child.
            GetComponentInParent<ObjectRaycasterBehavior>().Refresh();
        }

        private void LogWarning(ArtifactTypes artifact)
        {
            Debug.LogWarning($"Tried to spawn a prefab for the {artifact.ToString() + "-artifact"}, but it does not have any. Ignoring it!");
        }
    }
}
