/*
 * Records a won campaign level in the saved campaign state and carries commanders, artifacts,
 * wallets and criteria variables into the levels that the win unlocks. Initialize subscribes to
 * the facade's win-condition event and Dispose removes the same handler. The handler calls
 * SaveCompletedLevel only in campaign mode and only when the winning partnership holds a team that
 * is neither remote nor AI. SaveCompletedLevel looks up the campaign definition, then fetches the
 * campaign state and does the rest in the Wait callback: it builds the transfer data through
 * GetCommanderToTransfer, TransferLeftoverArtifacts and TransferWallets, marks the level
 * completed, fills each unlocked level, saves, and triggers an autosave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Skills;
using Zenject;
using Debug = UnityEngine.Debug;

namespace SongsOfConquest.Client.Adventure.Campaign
{
    public class AdventureCampaignSaver : IAdventureCampaignSaver, IInitializable, IDisposable
    {
        private IClientAdventureFacade            _adventureFacade;
        private ICampaignStateHandler            _campaignStateHandler;
        private IGameSaver                       _gameSaver;
        private ICampaignManifest                 _manifest;
        private IWielderLookup                 _wielderLookup;
        private ISkillLookup                    _skillLookup;

        public AdventureCampaignSaver(IClientAdventureFacade     adventureFacade,
                                      ICampaignStateHandler     campaignStateHandler,
                                      IGameSaver                gameSaver,
                                      ICampaignManifest         manifest,
                                      IWielderLookup          wielderLookup,
                                      ISkillLookup             skillLookup)
        {
            _adventureFacade       = adventureFacade;
            _campaignStateHandler  = campaignStateHandler;
            _gameSaver             = gameSaver;
            _manifest              = manifest;
            _wielderLookup         = wielderLookup;
            _skillLookup            = skillLookup;
        }

        public void Initialize()
        {
            // The event keeps a reference to this handler until Dispose removes it, so Initialize
            // and Dispose must be called as a pair.
            _adventureFacade.Commands.OnWinConditionComplete += HandleWinConditionCompleted;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnWinConditionComplete -= HandleWinConditionCompleted;
        }

        private void HandleWinConditionCompleted(AdventureGameResult payload)
        {
            var partnership = _adventureFacade.Teams.GetPartnershipByPartnershipId(payload.WinningPartnershipId);
            // Both checks must pass. Any one local team in the partnership is enough, even if its
            // partners are remote or AI.
            if(_adventureFacade.Level.StartInfo.Mode == AdventureGameMode.Campaign &&
               partnership.TeamsInPartnership.Any(teamId => !_adventureFacade.Teams.GetIsRemoteOrAI(teamId)))
            {
                SaveCompletedLevel();
            }
        }

        public void SaveCompletedLevel()
        {
            var startInfo = _adventureFacade.Level.StartInfo;
            // SaveCompletedLevel is public, so it repeats the campaign-mode check for direct
            // callers that skip the event handler.
            if(startInfo.Mode != AdventureGameMode.Campaign)
            {
                return;
            }

            var definition = _manifest.GetCampaign(startInfo.Campaign.CampaignIdentifier);
            // When there is no definition, the method logs and returns, and nothing is written to
            // the campaign state.
            if(definition == null)
            {
                Debug.LogError($"Failed to save completed level, missing definition for: {startInfo.Campaign.CampaignIdentifier}");
                return;
            }

            // Local teams here are alive, not neutral and have AI off. A dead local team therefore
            // adds no commanders, no wallet and no leftover artifacts. ToArray runs at once, so
            // the list reflects the teams at the time of the call, not when the state arrives.
            var localTeamIds = _adventureFacade.Teams.All.Where(x => x.IsAlive && !x.GetIsNeutral() && x.AiMode == AiMode.Off).Select(x => x.Id).ToArray();
            // The state is created if it does not exist yet. Every later step runs inside the
            // continuation.
            _campaignStateHandler.Get(startInfo.Campaign.CampaignIdentifier, createIfNotExist: true)
                .Wait(campaignState =>
                {
                    if(campaignState == null)
                    {
                        Debug.LogError($"Failed to save completed level, missing state for: {startInfo.Campaign.CampaignIdentifier}");
                        return;
                    }

                    // Single throws unless the level identifier appears exactly once in the
                    // definition's maps.
                    var completedLevelDefinition = definition.Maps.Single(x => x.Identifier == startInfo.Campaign.CampaignLevelIdentifier);

                    // The out ids are the source commander state ids. They are passed on so those
                    // commanders' artifacts are not gathered a second time as leftovers.
                    var transferredCommanders = GetCommanderToTransfer(completedLevelDefinition, localTeamIds, out int[] transferredCommanderIds);
                    // Leftover artifacts move only under the Everything setting and only when at
                    // least one commander transfers. They all go to the first transferred
                    // commander, which for the Top modes is the one with the most experience.
                    if(transferredCommanders.Count > 0 &&
                        completedLevelDefinition.TransferArtifacts == CampaignArtifactTransferType.Everything)
                    {
                        TransferLeftoverArtifacts(localTeamIds, transferredCommanderIds, transferredCommanders[0]);
                    }

                    var transferredWallets = new List<TransferredWallet>();
                    // When wallets or variables are not transferred, the unlocked levels receive
                    // empty lists rather than null.
                    if(completedLevelDefinition.TransferWallet)
                    {
                        transferredWallets.AddRange(TransferWallets(localTeamIds));
                    }

                    var transferredGameVariables = new List<GameCriteriaVariable>();
                    if(completedLevelDefinition.TransferGameVariables)
                    {
                        transferredGameVariables.AddRange(_adventureFacade.AllGameCriteriaVariables.ToList());
                    }

                    // Single requires exactly one entry for the completed level in the stored
                    // state; otherwise it throws before anything is saved.
                    campaignState.Levels.Single(cls => cls.Identifier == completedLevelDefinition.Identifier).IsCompleted = true;

                    //store transferred commander and other data in levels that we unlock
                    if(completedLevelDefinition.UnlocksMaps != null && completedLevelDefinition.UnlocksMaps.Length > 0)
                    {
                        // A level missing from the state is added. Earlier transfer data on an
                        // unlocked level is overwritten. Each level gets its own copy of the
                        // commander list, but all of them share the same wallet and variable list
                        // instances.
                        foreach(string levelToUnlockIdentifier in completedLevelDefinition.UnlocksMaps)
                        {
                            var unlocked = campaignState.Levels.SingleOrDefault(x => x.Identifier == levelToUnlockIdentifier);
                            if(unlocked == null)
                            {
                                unlocked = new CampaignLevelState { Identifier = levelToUnlockIdentifier };
                                campaignState.Levels.Add(unlocked);
                            }

                            unlocked.IsLocked             = false;
                            unlocked.TransferredCommanders = transferredCommanders.ToList();
                            unlocked.TransferredWallets    = transferredWallets;
                            unlocked.TransferredVariables  = transferredGameVariables;
                        }
                    }

                    // The campaign state is saved first, and the autosave is requested only after
                    // all levels have been updated.
                    _campaignStateHandler.Save(campaignState);
                    _gameSaver.AutoSaveOnCampaignWin(cancellationToken: default);
                });
        }

        /// <summary>
        /// Produces one entry per local team, holding that team's resources as returned by
        /// GetAllResources. An empty id array gives an empty list.
        /// </summary>
        private List<TransferredWallet> TransferWallets(int[] localTeamIds)
        {
            var transferWallets = new List<TransferredWallet>();

            foreach(int localTeamId in localTeamIds)
            {
                var team = _adventureFacade.Teams.Get(localTeamId);
                var transferredWallet = new TransferredWallet
                {
                    TeamId = localTeamId,
                    Resources = team.Resources.GetAllResources()
                };
                transferWallets.Add(transferredWallet);
            }

            return transferWallets;
        }

        /// <summary>
        /// Picks commanders according to the map's wielder transfer type and converts each one with
        /// the map's artifact, troop and bacteria flags. The Top modes rank commanders from all
        /// local teams together, not per team; for example, Top_2 with three local commanders of
        /// 500, 300 and 900 experience takes the 900 and 500 ones.
        /// </summary>
        private List<TransferredCommander> GetCommanderToTransfer(ICampaignMapDefinition map, int[] localTeamIds, out int[] transferredCommanderIds)
        {
            var collectedCommanders = new List<ICommanderState>();
            switch(map.TransferWielder)
            {
                case CampaignWielderTransferType.All:
                    // int.MaxValue makes Take keep every local commander, ordered by experience.
                    collectedCommanders.AddRange(GetCommandersWithHighestExperience(int.MaxValue));
                    break;
                case CampaignWielderTransferType.Top_1:
                    collectedCommanders.AddRange(GetCommandersWithHighestExperience(1));
                    break;
                case CampaignWielderTransferType.Top_2:
                    collectedCommanders.AddRange(GetCommandersWithHighestExperience(2));
                    break;
                case CampaignWielderTransferType.Top_3:
                    collectedCommanders.AddRange(GetCommandersWithHighestExperience(3));
                    break;
                case CampaignWielderTransferType.Specific:
                    // Specific matches commanders by reference name against the map's list. It
                    // does not filter by local team, so a listed commander on any team is
                    // selected.
                    bool HasDefinitionMatchingCommander(string name) => map.SpecificCommandersToTransfer.Any(x => x.Equals(name));
                    var specificCommanders = _adventureFacade.Commanders.All.Where(c => HasDefinitionMatchingCommander(c.Reference.Name));
                    collectedCommanders.AddRange(specificCommanders);
                    break;
                case CampaignWielderTransferType.None:
                    break;
                default:
                    // Any enum value not handled above throws, so a new transfer type needs a case
                    // here.
                    throw new NotImplementedException($"Missing implementation for {map.TransferWielder}");
            }

            transferredCommanderIds = collectedCommanders.Select(x => x.Id).ToArray();
            // A commander keeps its own artifacts and troops under any artifact or troop setting
            // other than None. The Everything setting only adds the leftovers on top.
            var transferCommanders = collectedCommanders.Select(state => ConvertToTransferCommander(_skillLookup,
                                                                                                  state,
                                                                                                  _wielderLookup.Get(state.Reference),
                                                                                                  _adventureFacade,
                                                                                                  map.TransferArtifacts != CampaignArtifactTransferType.None,
                                                                                                  map.TransferTroops   != CampaignTroopTransferType.None,
                                                                                                  map.TransferBacterias))
                                        .ToList();

            return transferCommanders;

            //local method to get commanders with most experience
            IEnumerable<ICommanderState> GetCommandersWithHighestExperience(int count) => _adventureFacade.Commanders.All
                                                                                                          .Where(x => localTeamIds.Contains(x.TeamId))
                                                                                                          .OrderByDescending(x => x.Stats.Experience)
                                                                                                          .Take(count);
        }

        /// <summary>
        /// Builds the carry-over record for one commander. Each of artifacts, troops and bacterias
        /// becomes an empty list when its flag is false. Artifacts owned by the commander pass
        /// through Cast, which throws if one is not an ArtifactState. Troops are reduced to their
        /// reference and stack size.
        /// </summary>
        public static TransferredCommander ConvertToTransferCommander(ISkillLookup                    skillLookup,
                                                                      ICommanderState                 state,
                                                                      ICommanderDefinition            definition,
                                                                      IClientAdventureFacade          adventureFacade, 
                                                                      bool                            transferArtifacts, 
                                                                      bool                            transferTroops, 
                                                                      bool                            transferBacterias)
        {
            var transferredArtifacts      = transferArtifacts
                                                ? adventureFacade.Artifacts.GetForOwner(state.Id).Cast<ArtifactState>()
                                                                 .ToList()
                                                : new List<ArtifactState>();
            var transferredTroops         = transferTroops
                                                ? adventureFacade.Troops.GetForCommander(state.Id)
                                                                 .Select(x => new TroopReference(x.Reference, x.Stats.Size))
                                                                 .ToList()
                                                : new List<TroopReference>();

            // Despite its name, allSkills collects the bacteria types that the commander's skills
            // grant at their current levels. These are used below to filter the bacterias.
            var allSkills = new List<BacteriaTypes>();

            var skillBacteriaLists = state.Skills.Select(x => skillLookup.GetDefinition(x).GetDefinitionForLevel(x.Level).Bacterias);
            
            foreach (var skillBacteriaList in skillBacteriaLists)
            {
                allSkills.AddRange(skillBacteriaList.Select(bacDef => bacDef.Type));
            }

            // A bacteria is carried over only if it is permanent, is not Reinforcements, and its
            // type comes from neither a specialization in the definition nor a skill. For example,
            // a permanent bacteria whose type one of the skills also grants is dropped.
            var transferredBacterias = transferBacterias
                                           ? state.Bacterias
                                                  .Where(x => x.BacteriaType                  != BacteriaTypes.Reinforcements 
                                                              && x.Duration.Type              == BacteriaDurationType.Permanent
                                                              && !definition.Specializations.Where(specializationDef => specializationDef.BacteriaType == x.BacteriaType).Any()
                                                              && !allSkills.Contains(x.BacteriaType))
                                                  .ToList() 
                                                : new List<BacteriaReference>();

            var transferred = new TransferredCommander
            {
                Name               = state.Reference.Name,
                Skills = state.Skills,
                Experience         = state.Stats.Experience,
                Artifacts          = transferredArtifacts,
                Troops             = transferredTroops,
                Bacterias          = transferredBacterias
            };
            return transferred;
        }

        /// <summary>
        /// Gathers every artifact owned by local-team commanders that did not transfer and appends
        /// them to the receiving commander's artifact list. Artifacts whose owner id is not one of
        /// those commanders are not included.
        /// </summary>
        private void TransferLeftoverArtifacts(int[] localTeamIds, int[] excludedOwnerIds, TransferredCommander commanderToReceiveArtifacts)
        {
            int[] allValidArtifactOwners = _adventureFacade.Commanders.All
                .Where(x => localTeamIds.Contains(x.TeamId) && !excludedOwnerIds.Contains(x.Id))
                .Select(x => x.Id).ToArray();
            // When every local commander transferred, there are no leftover owners and the method
            // returns.
            if(allValidArtifactOwners.Length == 0)
            {
                return;
            }

            var leftoverArtifacts = _adventureFacade.Artifacts.All
                .Where(x => allValidArtifactOwners.Contains(x.OwnerId)).Cast<ArtifactState>().ToList();
            commanderToReceiveArtifacts.Artifacts.AddRange(leftoverArtifacts);
        }
    }
}
