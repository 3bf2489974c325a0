/*
 * Contract for a node initialized with a root GameObject and a map entity.
 */
using SongsOfConquest.Common.Entities;
using UnityEngine;

public interface IMapEntityContainerNode
{
    void Initialize(GameObject root, IMapEntity entity);
}
