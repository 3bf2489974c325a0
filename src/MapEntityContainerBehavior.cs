/*
 * Once Zenject injects the map entity, this passes the entity and this GameObject to each active
 * IMapEntityContainerNode on it or its children.
 */
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

public class MapEntityContainerBehavior : MonoBehaviour
{
    [Inject]
    void Initialize(IMapEntity entity)
    {
        var containerNodes = GetComponentsInChildren<IMapEntityContainerNode>();
        foreach (var containerNode in containerNodes)
        {
            containerNode.Initialize(gameObject, entity);
        }
    }
}
