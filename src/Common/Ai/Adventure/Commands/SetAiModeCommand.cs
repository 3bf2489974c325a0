/*
 * Sets a team's AI mode and difficulty for the adventure, the battle or both. Auto-battle requests
 * may come from a team's own client during an active battle; every other mode must be
 * server-created. The builder broadcasts the response. When turns are not taken all at once and
 * the adventure mode would change, it also queues a turn style update so turn order can be
 * resorted. The executor then writes mode and difficulty into the adventure team, the battle team
 * or both, by the requested realm.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Photon;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Commands
{
    public class SetAiModeCommand : ICommandContainer
    {
        public enum Realm
        {
            
            Adventure,
            Battle,
            Both,
            /// <summary>
            /// Shares the underlying value of Adventure, so every realm check treats it as
            /// Adventure.
            /// </summary>
            Interpretation = Adventure,
        }
        
        public class Request : ICommandRequest
        {
            public int TeamId;
            public AiMode Mode;
            public AiDifficulty Difficulty;
            public Realm SettingRealm;

            public Request(int teamId, AiMode mode, AiDifficulty difficulty, Realm settingRealm)
            {
                TeamId = teamId;
                Mode = mode;
                Difficulty = difficulty;
                SettingRealm = settingRealm;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonBattleFacade _facade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                //validation only applies for asking to have a move performed by the AI. 
                if (request.Mode == AiMode.AutoBattle)
                {
                    if (!_facade.IsBattleActive)
                    {
                        return Fail();//cannot have AI applied unless is a battle.
                    }

                    // The battle team must have no AI mode yet, so an auto-battle request while
                    // one is already set fails.
                    if (_facade.Teams.Get(request.TeamId).AiMode != AiMode.None)
                    {
                        return Fail();//cannot have multiple moves simultaneously
                    }

                    if (!info.isServerCreatedRequest)
                    {
                        // A client-sent request passes only if the sending client belongs to the
                        // requested team; server-created ones skip this check.
                        if (!_facade.Teams.GetContainsClient(request.TeamId, clientID))
                        {
                            return Fail();
                        }
                    }
                    
                    return Succeed();
                }

                // Any mode other than auto-battle is accepted only from the server.
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }
                
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TeamId, request.Mode, request.Difficulty, request.SettingRealm), ResponseProcessType.AllClientsAddToHistory);
                
                //is it time to trigger end of turn mechanic
                var team = _adventureFacade.Teams.Get(request.TeamId);
                
                // Compares with the team's current adventure mode, so setting a mode it already
                // has queues no resort; under the all-at-once style no update is queued at all.
                if (_adventureFacade.Teams.CurrentTurnStyle != TurnStyle.AllAtOnce && team.AiMode != request.Mode)
                {
                    // Only realms that touch adventure state affect adventure turn order;
                    // Interpretation counts as Adventure here.
                    if (request.SettingRealm == Realm.Adventure || request.SettingRealm == Realm.Both)
                    {
                        Add(new UpdateAndResortTurnStyleCommand.Request(_adventureFacade.Teams.CurrentTurnStyle));//telling it to update itself
                    }
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public AiMode Mode;
            public AiDifficulty Difficulty;
            public Realm SettingRealm;

            public Response(int teamId, AiMode mode, AiDifficulty difficulty, Realm settingRealm)
            {
                TeamId = teamId;
                Mode = mode;
                SettingRealm = settingRealm;
                Difficulty = difficulty;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            [Inject]
            private ICommonBattleFacade _battleFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                if (response.SettingRealm == Realm.Adventure || response.SettingRealm == Realm.Both)
                {
                    // A missing adventure team logs an error and returns, which also skips the
                    // battle branch for Both.
                    if (_adventureFacade.Teams.Get(response.TeamId) == null)
                    {
                        UnityEngine.Debug.LogError($"Could not set AiMode ({response.Mode}) because team ({response.TeamId}) was not found in the battle state.");
                        return;
                    }
            
                    _adventureFacade.Teams.Get(response.TeamId).AiMode = response.Mode;
                    _adventureFacade.Teams.Get(response.TeamId).AiDifficulty = response.Difficulty;
                }

                if (response.SettingRealm == Realm.Battle || response.SettingRealm == Realm.Both)
                {
                    if (_battleFacade.IsBattleActive)
                    {
                        // Battle settings change only during an active battle and only for its
                        // attacker or defender. Otherwise, for example Both for a team outside the
                        // battle, only the adventure team is updated.
                        if (response.TeamId == _battleFacade.Teams.AttackingTeam.Id || response.TeamId == _battleFacade.Teams.DefendingTeam.Id)
                        {
                            if (_battleFacade.Teams.Get(response.TeamId) == null)
                            {
                                UnityEngine.Debug.LogError($"Could not set AiMode ({response.Mode}) because team ({response.TeamId}) was not found in the battle state.");
                                return;
                            }
            
                            _battleFacade.Teams.Get(response.TeamId).AiMode = response.Mode;
                            _battleFacade.Teams.Get(response.TeamId).AiDifficulty = response.Difficulty;
                        }
                    }
                }
            }
        }
    }
}
