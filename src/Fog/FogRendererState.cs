/*
 * Two-state enum; Default is explicitly 0, so an uninitialized field holds Default.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Zenject;

namespace Fog
{
    public enum FogRendererState
    {
        Default = 0,
        ShowEverything,
    }
}
