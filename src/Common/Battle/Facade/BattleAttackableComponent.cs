/*
 * Sets up a battle map entity to be attacked. It stores one designer-set rule for which troops may
 * attack it and copies that rule into the static data. It supplies empty overridable data and
 * names the server, client and AI component types built from this blueprint.
 */
using System;
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    public class BattleAttackableComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// Serialized so the rule is set in the inspector; CreateStaticData copies it into each
        /// entity's static data.
        /// </summary>
        [SerializeField]
        public WhoCanAttack _whoCanAttack;

        public enum WhoCanAttack
        {
            Everyone,
            EnemiesOnly,
            FriendsOnly
        }

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new BattleAttackableComponentOverridableData();
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new BattleAttackableComponentStaticData
            {
                WhoCanAttack = _whoCanAttack
            };
        }

        public override Type ServerComponentType => typeof(ServerBattleAttackableComponent);
        public override Type ClientComponentType => typeof(ClientBattleAttackableComponent);
        public override Type AIComponentType => typeof(AIBattleAttackableComponent);
        /// <summary>
        /// Priority 1 orders this blueprint relative to other entity components.
        /// </summary>
        public override int Priority => 1;

    }

    [Serializable]
    public class BattleAttackableComponentOverridableData : IMapEntityComponentOverridableData
    {
            
    }

    public class BattleAttackableComponentStaticData : IMapEntityComponentStaticData
    {
        public BattleAttackableComponent.WhoCanAttack WhoCanAttack;
    }
}
