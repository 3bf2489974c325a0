/*
 * Map entity component describing how an entity is presented: ambience sound and level-state keys,
 * an optional specific upgrade sound, create and destroy effects for adventure and battle, and a
 * culling type. Its view type can be read, changed through SetType, and is reported through the
 * OnTypeSet callback.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public interface IViewComponent : IMapEntityComponent, IDisposable
    {
        string AmbienceSoundKey { get; }

        string AmbienceLevelStateKey { get; }

        bool HasSpecificUpgradeSound { get; }

        string SpecificUpgradeSoundKey { get; }

        AdventureSpecialEffectType AdventureCreateEffect { get; }

        AdventureSpecialEffectType AdventureDestroyEffect { get; }

        BattleSpecialEffectType BattleCreateEffect { get; }

        BattleSpecialEffectType BattleDestroyEffect { get; }

        ViewComponent.ViewType Type { get; }

        Action<ViewComponent.ViewType> OnTypeSet { get; set; }

        void SetType(ViewComponent.ViewType type);

        ViewComponent.CullingType CullingType { get; }
    }
}
