/*
 * Plain data holders with public fields and no logic, each carrying the values for one kind of
 * battle occurrence: battle end, attack, damage, turn change, client sync state, troop creation,
 * AI mode change and Faey fire.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Battle.Facade
{
    public class OnBattleOverPayload
    {
        public int WinningCommanderId;
        public int LosingCommanderId;
    }


    public class OnAttackPayload
    {
        public int AttackerId;
        public bool DidAttackMapEntity;
        public DamageResult Result;
    }


    public class OnDamagePayload
    {
        public int AttackerId;
        public bool TargetIsMapEntity;
        public DamageResult Result;
        public bool IsSplashDamage;
        public int BacteriaType;
    }


    /// <summary>
    /// Holds both the previous and the new troop and team ids, so a consumer can compare the pairs
    /// to see whether the active team changed.
    /// </summary>
    public class OnNewTurnPayload
    {
        public int PreviousTroopId;
        public int NewTroopId;
        public int PreviousTeamId;
        public int NewTeamId;
    }
    

    public class OnClientSyncStateChangedPayload
    {
        public int ClientId;
        public ClientSyncStateType StateType;
    }


    public class OnTroopCreatedPayload
    {
        public IBattleTroopState TroopState;
    }
    
    
    public class OnBattleAiModeChangedPayload
    {
        public int TeamId;
    }

    
    public class OnFaeyFirePayload
    {
        public int AttackerId;
        /// <summary>
        /// Carries a list of results, where the attack and damage payloads carry a single one.
        /// </summary>
        public List<DamageResult> DamageResults;
    }
}
