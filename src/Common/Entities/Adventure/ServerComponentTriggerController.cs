/*
 * Turns trigger lists attached to map entities and commanders into queued server commands, either
 * at once or after a number of that team's turns. Each public GetTriggerCommands method pushes a
 * fresh TriggeredCommandsContainer, runs its triggers through TryExecuteTriggers, then pops and
 * returns the container to the caller. While a container is on top of the stack, every request and
 * response queued by the handlers goes into it. Delayed series are kept as JSON in the trigger
 * provider's SerializedTriggerContainers with a countdown, and HandleNewTurn runs them once it is
 * subscribed by Initialize. ExecuteTriggers dispatches each entry by type and closes every series
 * with a completion response and the OnTrigger callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.AtmosphereNS;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Sound;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Objectives.Story;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Triggers;
using SongsOfConquest.Server;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
  public class ServerComponentTriggerController : CommonComponentTriggerController, IServerComponentTriggerController, IComponentTriggerEvents
  {
    //injection
    [Inject]
    private ICommonAdventureFacade _facade;

    [Inject]
    private IJsonSerializer _jsonSerializer;

    [Inject]
    private IArmyFactory _armyFactory;

    [Inject]
    private IArtifactLookup _artifactLookup;

    [Inject]
    private ITriggerProvider _triggerProvider;

    [Inject]
    private ISkillLookup _skillLookup;

    [Inject]
    private IServerCommandProcessor _serverCommandProcessor;

    [Inject]
    private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

    /// <summary>
    /// Raised once at the end of every executed series, immediate or delayed, with the interactor
    /// id and the series identifier.
    /// </summary>
    public Action<ITriggerPayload> OnTrigger { get; set; }

    /// <summary>
    /// QueueRequest, QueueResponse and every delegated trigger write into the container on top of
    /// this stack. Peek throws on an empty stack, so handlers only work between a push and the
    /// matching pop. Only the two public methods and ExecuteDelayedTriggers push.
    /// </summary>
    private Stack<TriggeredCommandsContainer> _commandContainers = new Stack<TriggeredCommandsContainer>();

    public void Initialize()
    {
      // Without this subscription, stored delayed triggers are never counted down or run. Dispose
      // removes the same handler.
      _facade.Commands.OnNewTurn += HandleNewTurn;
    }

    public void Dispose()
    {
      _facade.Commands.OnNewTurn -= HandleNewTurn;
    }

    private void HandleNewTurn(OnNewTurnPayload payload)
    {
      // Only containers whose teamId matches a team in the new turn are counted down. A container
      // belonging to another team keeps its delay untouched.
      foreach (var turnTeamData in payload.NewTurn.Teams)
      {
        var index = 0;
        // An index loop is used because due entries are removed while the list is walked. Count is
        // read again on every pass.
        while (index < _triggerProvider.SerializedTriggerContainers.Count)
        {
          var container = _triggerProvider.SerializedTriggerContainers[index];
          if (container.teamId != turnTeamData.TeamId)
          {
            // Entries of other teams are skipped without change.
            index++;
            continue;
          }

          // Example: a container stored with delay 2 for team 3 drops to 1 at team 3's next turn,
          // and to 0 at the turn after, when it runs.
          container.delay--;

          if (container.delay <= 0)
          {
            // The entry is removed before it runs, and index is not advanced, so the next entry
            // shifts into this slot and is still checked.
            _triggerProvider.SerializedTriggerContainers.RemoveAt(index);
            // Deserializing gives a new TriggerContainer built from the stored JSON, not the
            // object that was serialized.
            var deserializedContainer = _jsonSerializer.FromJson<TriggerContainer>(container.serializedData);
            ExecuteDelayedTriggers(deserializedContainer);
          }
          else
          {
            index++;
          }
        }
      }
    }

    private void ExecuteDelayedTriggers(TriggerContainer deserializedContainer)
    {
      // No caller container exists during a turn event, so this series gets its own container.
      // That container is executed on the server command processor right away and then discarded.
      _commandContainers.Push(new TriggeredCommandsContainer());
      ExecuteTriggers(deserializedContainer);
      _commandContainers.Peek().Execute(_serverCommandProcessor);
      _commandContainers.Pop();
    }

    /// <summary>
    /// Queues the registration request first, so it comes before any trigger command in the
    /// returned container. The caller must execute the container; this method only fills it.
    /// interactorId must resolve to a commander, because the team is read from it.
    /// </summary>
    public TriggeredCommandsContainer GetTriggerCommandsForEntity(int delay, IMapEntity mapEntity, string triggerIdentifier, List<TriggerData> triggerData, int interactorId, TriggerExecutedCommand.TriggerSource triggerSource, int randomSeed, string identifier = null)
    {
      var triggerContainer = new TriggeredCommandsContainer();
      _commandContainers.Push(triggerContainer);
      
      var interactorTeamId = _facade.Commanders.Get(interactorId).TeamId;
      
      QueueRequest(new RegisterMapEntityTriggerCommand.Request(interactorId, mapEntity.Id, identifier));
      // Stays null for entity triggers, so SendTriggerExecuted reports -1 as the commander id and
      // team and a zero position.
      TriggerCommanderData commanderData = null;

      var entityData = new TriggerEntityData { MapEntityId = mapEntity.Id };
      var interactorData = new InteractorData { InteractorId = interactorId, InteractorTeamId = interactorTeamId };
      
      var isAiTeam = _facade.Teams.Get(interactorTeamId).AiMode != AiMode.Off;
      // Only the list returned by FilterTriggerData for this AI flag is passed on, not the raw
      // trigger list.
      var filteredTriggerData = FilterTriggerData(isAiTeam, triggerData);
      
      // Responses for this series are addressed only to the client of the interactor's team.
      var clients = new[]{ _facade.Teams.GetClientForTeam(interactorTeamId) };
      
      TryExecuteTriggers(
        delay,
        triggerIdentifier,
        filteredTriggerData,
        interactorData,
        entityData,
        commanderData,
        triggerSource,
        randomSeed,
        interactorTeamId,
        clients);

      // The pop balances the push above, leaving the stack as it was before the call.
      _commandContainers.Pop();
      return triggerContainer;
    }

    /// <summary>
    /// Runs every trigger on triggerCommander whose type matches the source. Both the entity and
    /// the commander battle and death sources map to the same commander trigger types.
    /// </summary>
    public TriggeredCommandsContainer GetTriggerCommandsForCommander(int delay, ICommanderState interactingCommander, ICommanderState triggerCommander, TriggerExecutedCommand.TriggerSource triggerSource, int randomSeed)
    {
      var triggerContainer = new TriggeredCommandsContainer();
      _commandContainers.Push(triggerContainer);
      
      CommanderTriggerType commanderTriggerType;
      // Example: EntityPostBattleTrigger and CommanderPostBattleTrigger both select PostBattle.
      // Any source without a case here, including the other entity sources, throws before anything
      // is queued, but the pushed container is then never popped.
      switch (triggerSource)
      {
        case TriggerExecutedCommand.TriggerSource.CommanderAreaTrigger:
          commanderTriggerType = CommanderTriggerType.Area;
          break;
        case TriggerExecutedCommand.TriggerSource.CommanderPreBattleTrigger:
        case TriggerExecutedCommand.TriggerSource.EntityPreBattleTrigger:
          commanderTriggerType = CommanderTriggerType.PreBattle;
          break;
        case TriggerExecutedCommand.TriggerSource.CommanderPostBattleTrigger:
        case TriggerExecutedCommand.TriggerSource.EntityPostBattleTrigger:
          commanderTriggerType = CommanderTriggerType.PostBattle;
          break;
        case TriggerExecutedCommand.TriggerSource.CommanderPostDeathTrigger:
        case TriggerExecutedCommand.TriggerSource.EntityPostDeathTrigger:
          commanderTriggerType = CommanderTriggerType.PostDeath;
          break;
        default:
          throw new InvalidOperationException($"Cannot execute {triggerSource} on a commander trigger!");
      }
      
      // Entity data is only set when the trigger commander has a parent map entity; otherwise the
      // response reports -1 as the entity id.
      var entityData = triggerCommander.HasParentMapEntity() ? new TriggerEntityData { MapEntityId = triggerCommander.ParentMapEntityId } : null;
      var interactorData = new InteractorData { InteractorId = interactingCommander.Id, InteractorTeamId = interactingCommander.TeamId };
      
      CommanderTriggerData postTriggerData = null;
      // The trigger data is copied into commanderData only for delayed series or PostDeath
      // triggers. In every other case SerializedTriggerData in the response stays null.
      if (delay != 0 ||  commanderTriggerType == CommanderTriggerType.PostDeath)
      {
        postTriggerData = triggerCommander.Triggers?.FirstOrDefault(x => x.Type == commanderTriggerType);
      }

      //create duplicate of triggerdata for post conditions or delayed trigger
      if (postTriggerData != null)
      {
        // The JSON round trip yields a separate object, so the copy held in commanderData is not
        // the one in the commander's live Triggers list.
        postTriggerData = _jsonSerializer.FromJson<CommanderTriggerData>(_jsonSerializer.ToJson(postTriggerData));
      }

      var commanderData = new TriggerCommanderData
      {
        CommanderId = triggerCommander.Id,
        TeamId = triggerCommander.TeamId,
        Position = triggerCommander.Position,
        TriggerData = postTriggerData
      };
      // As in the entity path, the registration request is queued before any trigger command.
      QueueRequest(
        new RegisterCommanderTriggerCommand.Request(interactingCommander.Id, triggerCommander.Id, commanderTriggerType));
      
      // All entries of the matching type run, in order, each under its own TriggerIdentifier. They
      // share one container, one random seed and one client list.
      var commandTriggerDatas = triggerCommander.Triggers.Where(x => x.Type == commanderTriggerType);
      var clients = new []{ _facade.Teams.GetClientForTeam(interactingCommander.TeamId) };
      var isAiTeam = _facade.Teams.Get(interactingCommander.TeamId).AiMode != AiMode.Off;

      foreach (var commanderTriggerData in commandTriggerDatas)
      {
        var filteredTriggerData = FilterTriggerData(isAiTeam, commanderTriggerData.TriggerData);

        TryExecuteTriggers(
          delay,
          commanderTriggerData.TriggerIdentifier,
          filteredTriggerData,
          interactorData,
          entityData,
          commanderData,
          triggerSource,
          randomSeed,
          interactingCommander.TeamId,
          clients);
      }

      _commandContainers.Pop();
      
      return triggerContainer;
    }

   

    /// <summary>
    /// Wraps the series in a TriggerContainer. With delay 0 it runs now; otherwise it is stored as
    /// JSON for HandleNewTurn to run later.
    /// </summary>
    private void TryExecuteTriggers(
      int delay,
      string triggerIdentifier,
      List<TriggerData> triggerData,
      InteractorData interactorData,
      TriggerEntityData entityData,
      TriggerCommanderData commanderData,
      TriggerExecutedCommand.TriggerSource triggerSource,
      int randomSeed,
      int teamId,
      int[] clients)
    {
      var triggerContainer = new TriggerContainer
      {
        triggerIdentifier = triggerIdentifier,
        triggerData = triggerData,
        interactorData = interactorData,
        entityData = entityData,
        commanderData = commanderData,
        triggerSource = triggerSource,
        randomSeed = randomSeed,
        teamId = teamId,
        clients = clients
      };

      // Directly execute if there's no delay
      if (delay == 0)
      {
        if (!string.IsNullOrEmpty(triggerIdentifier))
        {
          // Running a named series now cancels any pending delayed copy with the same identifier.
          // Example: "A" waiting with delay 3 is dropped when "A" fires immediately.
          _triggerProvider.SerializedTriggerContainers.RemoveAll(x => x.triggerIdentifier == triggerIdentifier);
        }
        ExecuteTriggers(triggerContainer);
      }
      //There is a delay,so add to the serialized containers
      else
      {
        // Only the identifier, delay and team stay readable; everything else needed to run later
        // is in serializedData.
        var serializedContainer = new SerializedTriggerContainer
        {
          triggerIdentifier = triggerIdentifier,
          delay = delay,
          teamId = teamId,
          serializedData = _jsonSerializer.ToJson(triggerContainer)
        };

        // If it has an identifier, then only replace the existing one if the new delay isn't higher
        if (!string.IsNullOrEmpty(triggerIdentifier))
        {
          // This branch keeps at most one pending container per identifier, which SingleOrDefault
          // relies on. Example: pending delay 3, new delay 2 or 3: the new one replaces it. New
          // delay 5: the pending one stays and the new one is dropped.
          var existingSerializedTriggerContainer = _triggerProvider.SerializedTriggerContainers.SingleOrDefault(x => x.triggerIdentifier == serializedContainer.triggerIdentifier);
          if (existingSerializedTriggerContainer != null)
          {
            if (serializedContainer.delay <= existingSerializedTriggerContainer.delay)
            {
              _triggerProvider.SerializedTriggerContainers.Remove(existingSerializedTriggerContainer);
              _triggerProvider.SerializedTriggerContainers.Add(serializedContainer);
            }
          }
          else
          {
            _triggerProvider.SerializedTriggerContainers.Add(serializedContainer);
          }
        }
        // No need to check for existence, doesn't have an identifier 
        else
        {
          // Unnamed containers pile up independently, and one cannot replace or cancel another.
          _triggerProvider.SerializedTriggerContainers.Add(serializedContainer);
        }
      }
    }

    /// <summary>
    /// Runs entries in list order and passes the list position as the trigger index, so a
    /// TriggerExecuted response can point to one entry. Only the message, dialogue, reward,
    /// penalty, unban, remove and story objective handlers send that response.
    /// </summary>
    private void ExecuteTriggers(TriggerContainer c)
    {
      for (var i = 0; i < c.triggerData.Count; i++)
      {
        var trigger = c.triggerData[i];

        switch (trigger.Type)
        {
          // Signal queues nothing but still uses up its index.
          case TriggerType.Signal:
            break;
          case TriggerType.Message:
            HandleMessageTrigger(trigger.MessageData, c.interactorData, c.entityData, c.commanderData, i, c.triggerSource, c.clients);
            break;
          case TriggerType.Dialogue:
            HandleDialogueTrigger(trigger.DialogueDefinition, c.interactorData, c.entityData, c.commanderData, i, c.clients, c.triggerSource);
            break;
          case TriggerType.Reward:
            HandleRewardTrigger(trigger.Reward, c.interactorData, c.entityData, c.commanderData, i, c.triggerSource, c.randomSeed, c.clients);
            break;
          case TriggerType.Penalty:
            HandlePenaltyTrigger(trigger.Penalty, c.interactorData, c.entityData, c.commanderData, i, c.triggerSource, c.randomSeed, c.clients);
            break;
          case TriggerType.UnbanCommander:
            HandleUnbanCommanderTrigger(trigger.CommanderToUnban, c.interactorData, c.entityData, c.commanderData, i, c.triggerSource, c.clients);
            break;
          case TriggerType.UnbanBuilding:
            HandleUnbanBuildingTrigger(trigger.BuildingToUnban, c.interactorData, c.entityData, c.commanderData, i, c.triggerSource, c.clients);
            break;
          case TriggerType.RemoveTrigger:
            HandleRemoveTrigger(trigger.TriggerToRemove, c.interactorData, c.entityData, c.commanderData, i, c.triggerSource, c.clients);
            break;
          case TriggerType.StoryActor:
            HandleStoryActorTrigger(trigger.StoryActor, c.teamId);
            break;
          case TriggerType.StoryObjective:
            HandleStoryObjectiveTrigger(trigger.StoryObjective, i, c);
            break;
          case TriggerType.GameOver:
            HandleGameOverTrigger(trigger.GameOver, c.teamId, c.clients);
            break;
          case TriggerType.Landscaper:
            HandleLandscaperTrigger(c.teamId, trigger.Landscaper);
            break;
          case TriggerType.ConvertCommander:
            // Most types hand off to their own Trigger method, passing the top container so their
            // commands join this series.
            trigger.ConvertCommander.Trigger(_facade, _commandContainers.Peek(), GetInteractorCommander(c.interactorData));
            break;
          case TriggerType.Music:
            HandleMusicTrigger(c.teamId, trigger.Music);
            break;
          case TriggerType.AutoSave:
            HandleAutoSaveTrigger(trigger.AutoSave, c.teamId);
            break;
          case TriggerType.SpawnCommander:
            trigger.SpawnCommander.Trigger(_facade, _commandContainers.Peek(), trigger.SpawnCommander);
            break;
          case TriggerType.Teleport:
            trigger.Teleport.Trigger(_facade, _commandContainers.Peek(), GetInteractorCommander(c.interactorData));
            break;
          case TriggerType.GatherCommanders:
            trigger.GatherCommanders.Trigger(_facade, _commandContainers.Peek(), GetInteractorCommander(c.interactorData));
            break;
          case TriggerType.KillTeam:
            // Team ownership is taken from the trigger source, not from the interactor; see
            // GetSourceTeamId.
            trigger.KillTeam.Trigger(_facade, _commandContainers.Peek(), GetSourceTeamId(c));
            break;
          case TriggerType.IsBroken:
            trigger.IsBroken.Trigger(c.entityData, _commandContainers.Peek());
            break;
          case TriggerType.Claim:
            trigger.Claim.Trigger(_facade, _commandContainers.Peek(), GetInteractorCommander(c.interactorData));
            break;
          case TriggerType.RemoveCommander:
            trigger.RemoveCommander.Trigger(_facade, _commandContainers.Peek(), trigger.RemoveCommander, GetInteractorCommander(c.interactorData));
            break;
          case TriggerType.EndTurn:
            trigger.EndTurn.Trigger(_facade, _commandContainers.Peek());
            break;
          case TriggerType.GameConfig:
            trigger.GameConfig.Trigger(_commandContainers.Peek());
            break;
          case TriggerType.Atmosphere:
            trigger.Atmosphere.Trigger(_facade, _commandContainers.Peek());
            break;
          case TriggerType.GameCriteriaVariable:
            trigger.gameCriteriaVariable.Trigger(_commandContainers.Peek(), c.teamId, GetInteractorCommander(c.interactorData));
            break;
          case TriggerType.StopSign:
            trigger.StopSign.Trigger(_commandContainers.Peek());
            break;
          case TriggerType.MagicGate:
            trigger.MagicGate.Trigger(_commandContainers.Peek());
            break;
          case TriggerType.PlaySound:
            trigger.PlaySound.Trigger(_commandContainers.Peek(), GetInteractorCommander(c.interactorData));
            break;
          case TriggerType.SpawnHostile:
            trigger.SpawnHostile.Trigger(_commandContainers.Peek());
            break;
          case TriggerType.KillHostile:
            trigger.KillHostile.Trigger(_commandContainers.Peek(), _facade);
            break;
          case TriggerType.FadeToBlack:
            trigger.FadeToBlack.Trigger(_commandContainers.Peek(),GetInteractorCommander(c.interactorData).TeamId);
            break;
          case TriggerType.Portal:
            trigger.Portal.Trigger(_commandContainers.Peek(), GetInteractorCommander(c.interactorData));
            break;
          case TriggerType.Pause:
            trigger.Pause.Trigger(_commandContainers.Peek(), c.clients);
            break;
          case TriggerType.MapEntity:
            trigger.MapEntity.Trigger(_facade, _commandContainers.Peek());
            break;
          case TriggerType.Tutorial:
            trigger.Tutorial.Trigger(_commandContainers.Peek(), c.teamId);
            break;
          case TriggerType.SpecialEffect:
            trigger.SpecialEffect.Trigger(_commandContainers.Peek(), _facade, c);
            break;
          case TriggerType.HostileGrowth:
            trigger.HostileGrowth.Trigger(_commandContainers.Peek(), _facade);
            break;
          case TriggerType.PreventWallConstruction:
            trigger.PreventWallConstruction.Trigger(_facade, _commandContainers.Peek());
            break;
          case TriggerType.TownRestriction:
            trigger.TownRestriction.Trigger(_facade, _commandContainers.Peek());
            break;
          default:
            // An unknown type throws and ends the series. Commands queued by earlier entries
            // remain in the container, and no completion response is queued.
            throw new InvalidOperationException($"Trigger of type:{trigger.Type} is not supported!");
        }
      }

      //send this to all clients and wait for them to respond
      _commandContainers.Peek().QueueResponse(new TriggerSeriesCompletedCommand.Response(), ResponseProcessType.SendToClients);
      // The completion response is queued after all entries, so it follows every command of the
      // series. OnTrigger is raised after queuing, before the container is executed.
      OnTrigger?.SafeInvoke(new TriggerPayload(c.interactorData.InteractorId, c.triggerIdentifier));
    }
    
    /// <summary>
    /// Looks the interactor up again on each call, so it reads the commander state current at that
    /// moment.
    /// </summary>
    private ICommanderState GetInteractorCommander(InteractorData data)
    {
      return _facade.Commanders.Get(data.InteractorId);
    }
    
    /// <summary>
    /// Precedence: the trigger commander's team, then the owner of the trigger entity, else -1.
    /// Example: an entity trigger has no commanderData, so the entity's owning team is used.
    /// </summary>
    private int GetSourceTeamId(TriggerContainer c)
    {
      if (c.commanderData != null)
      {
        return c.commanderData.TeamId;
      }

      if (c.entityData != null)
      {
        return _facade.MapEntities.GetOwningTeamId(c.entityData.MapEntityId);
      }

      return -1;
    }

    /// <summary>
    /// The TriggerExecuted response is queued before the reward requests. Rewards are rolled from
    /// the seed, the interactor's team and the AI difficulty settings. Each reward may expand into
    /// several requests, queued in order.
    /// </summary>
    private void HandleRewardTrigger(
      Rewards.RuntimeReward runtimeReward,
      InteractorData interactorData,
      TriggerEntityData entityData,
      TriggerCommanderData commanderData,
      int triggerIndex,
      TriggerExecutedCommand.TriggerSource triggerSource,
      int randomSeed,
      int[] clients)
    {
      SendTriggerExecuted(interactorData, entityData, commanderData, triggerIndex, triggerSource, randomSeed, clients);

      var commander = _facade.Commanders.Get(interactorData.InteractorId);
      var rewards = runtimeReward.GetRewardData(randomSeed, commander.TeamId, _aiAdventureDifficultySettings);
      
      for (var i = 0; i < rewards.Count; i++)
      {
        var commandRequests = RuntimeRewardUtilities.GetRequestForReward(RewardSource.Trigger, rewards[i], commander, _jsonSerializer, _armyFactory, _facade, _artifactLookup, _skillLookup, "");
        foreach (var request in commandRequests)
        {
          QueueRequest(request);
        }
      }
    }

    /// <summary>
    /// Same order as the reward handler, but penalties are rolled from the seed alone. The
    /// interactor is looked up again for each penalty.
    /// </summary>
    private void HandlePenaltyTrigger(
      RuntimePenalty runtimePenalty,
      InteractorData interactorData,
      TriggerEntityData entityData,
      TriggerCommanderData commanderData,
      int triggerIndex,
      TriggerExecutedCommand.TriggerSource triggerSource,
      int randomSeed,
      int[] clients)
    {
      SendTriggerExecuted(interactorData, entityData, commanderData, triggerIndex, triggerSource, randomSeed, clients);

      var penalties = runtimePenalty.GetPenaltyData(randomSeed);

      for (var i = 0; i < penalties.Count; i++)
      {
        var commandRequests = penalties[i].GetRequestForPenalty(_facade.Commanders.Get(interactorData.InteractorId), _jsonSerializer, _facade, _armyFactory);
        foreach (var request in commandRequests)
        {
          QueueRequest(request);
        }
      }
    }

    /// <summary>
    /// Dialogue entries whose camera points at a named focus point have that entity claimed before
    /// the TriggerExecuted response and unclaimed after it. Entries with an empty or "none"
    /// reference, or a non-Point target, are skipped. An entity named by two entries is claimed and
    /// unclaimed twice.
    /// </summary>
    private void HandleDialogueTrigger(
      Dialogue.DialogueDefinition dialogue,
      InteractorData interactorData,
      TriggerEntityData entityData,
      TriggerCommanderData commanderData,
      int triggerIndex,
      int[] clients,
      TriggerExecutedCommand.TriggerSource triggerSource)
    {
      //get all map entities that have a camera focus point and are claimable
      var referencableCameraFocusPointEntities = _facade.MapEntities.All.Where(x => x.HasComponent<ICameraFocusPointComponent>() && x.HasComponent<IClaimableComponent>()).ToArray();
      var referencableEntities = new List<IMapEntity>();

      foreach (var entry in dialogue.Entries)
      {
        if (entry.Camera.reference == "none" || string.IsNullOrEmpty(entry.Camera.reference) || entry.Camera.TargetType != CameraFocusPointTargetType.Point)
        {
          continue;
        }

        var mapEntity = referencableCameraFocusPointEntities.FirstOrDefault(
          x => x.GetComponent<ICameraFocusPointComponent>().Name == entry.Camera.reference);
        if (mapEntity != null)
        {
          referencableEntities.Add(mapEntity);
        }
      }

      //we have to claim them to get them visible on client
      foreach (var mapEntity in referencableEntities)
      {
        QueueRequest(new ClaimMapEntityCommand.Request(interactorData.InteractorId, mapEntity.Id, ClaimMapEntityAction.UtilityClaim));
      }

      // The seed is sent as 0 here, unlike the reward, penalty and story objective handlers.
      SendTriggerExecuted(interactorData, entityData, commanderData, triggerIndex, triggerSource, 0, clients);

      //then release them
      foreach (var mapEntity in referencableEntities)
      {
        QueueRequest(new UnclaimMapEntityCommand.Request(mapEntity.Id));
      }
    }

    private void HandleMessageTrigger(
      MessageTriggerData messageTriggerData,
      InteractorData interactorData,
      TriggerEntityData entityData,
      TriggerCommanderData commanderData,
      int triggerIndex,
      TriggerExecutedCommand.TriggerSource triggerSource,
      int[] clients)
    {
      // get cameraFocusPoint map entity that is referenced (if there is one referenced)
      IMapEntity cameraFocusPointEntity = null;
      if (messageTriggerData.Camera.TargetType == CameraFocusPointTargetType.Point)
      {
        // At most one entity may match the name: SingleOrDefault throws if two claimable focus
        // points share it.
        cameraFocusPointEntity = _facade.MapEntities.All.SingleOrDefault(
          x => x.HasComponent<ICameraFocusPointComponent>() &&
               x.HasComponent<IClaimableComponent>() &&
               x.GetComponent<ICameraFocusPointComponent>().Name == messageTriggerData.Camera.reference);
      }

      // we have to claim them to get them visible on client
      if (cameraFocusPointEntity != null)
      {
        QueueRequest(new ClaimMapEntityCommand.Request(interactorData.InteractorId, cameraFocusPointEntity.Id, ClaimMapEntityAction.UtilityClaim));
      }

      SendTriggerExecuted(interactorData, entityData, commanderData, triggerIndex, triggerSource, 0, clients);

      // then release them
      if (cameraFocusPointEntity != null)
      {
        QueueRequest(new UnclaimMapEntityCommand.Request(cameraFocusPointEntity.Id));
      }
    }

    private void HandleUnbanCommanderTrigger(UnbanCommanderTriggerData triggerData, InteractorData interactorData, TriggerEntityData entityData, TriggerCommanderData commanderData, int triggerIndex, TriggerExecutedCommand.TriggerSource triggerSource, int[] clients)
    {
      SendTriggerExecuted(interactorData, entityData, commanderData, triggerIndex, triggerSource, 0, clients);

      switch (triggerData.Type)
      {
        case UnbanCommanderTriggerDataType.Unban:
          QueueRequest(new UnbanCommanderCommand.Request { TeamId = triggerData.TeamId, Reference = triggerData.Commander });
          break;
        case UnbanCommanderTriggerDataType.Ban:
          QueueRequest(new BanCommanderCommand.Request { TeamId = triggerData.TeamId, Reference = triggerData.Commander });
          break;
        default:
          // Any other type throws after the TriggerExecuted response has already been queued.
          throw new ArgumentOutOfRangeException($"Missing {triggerData.Type}");
      }
    }

    private void HandleUnbanBuildingTrigger(UnbanBuildingTriggerData triggerData, InteractorData interactorData, TriggerEntityData entityData, TriggerCommanderData commanderData, int triggerIndex, TriggerExecutedCommand.TriggerSource triggerSource, int[] clients)
    {
      SendTriggerExecuted(interactorData, entityData, commanderData, triggerIndex, triggerSource, 0, clients);
      QueueRequest(new UnbanBuildingCommand.Request { TeamId = triggerData.TeamId, Building = triggerData.Building });
    }

    private void HandleRemoveTrigger(string triggerToRemove, InteractorData interactorData, TriggerEntityData entityData, TriggerCommanderData commanderData, int triggerIndex, TriggerExecutedCommand.TriggerSource triggerSource, int[] clients)
    {
      SendTriggerExecuted(interactorData, entityData, commanderData, triggerIndex, triggerSource, 0, clients);
      QueueRequest(new RemoveTriggerCommand.Request(triggerToRemove));
    }

    private void HandleLandscaperTrigger(int teamId, LandscaperTriggerData triggerData)
    {
      // This identifier means no landscaper was chosen, so nothing is queued.
      if (triggerData.Identifier == "NoLandscaper")
      {
        return;
      }

      // Find all entities with a landscaper component that match the stampObject in the trigger
      var stampComponents = _facade.MapEntities.GetAllEntitiesWithComponent<ILandscaperComponentComponent>()
        .Select(x => x.GetComponent<ILandscaperComponentComponent>())
        .Where(x => x.Identifier == triggerData.Identifier).ToArray();
      
      // A missing match is only logged; the remaining triggers in the series still run.
      if (stampComponents.Length == 0)
      {
        Debug.Log($"Could not find a landscaper component with identifier: {triggerData.Identifier}");
        return;
      }
      
      // Gather stamp requests that we need to send out
      foreach (var component in stampComponents)
      {
        // Every matching component queues its own stamp request for this team.
        QueueRequest(component.GetStampRequest(teamId));
      }
    }

    private void HandleMusicTrigger(int teamId, MusicTriggerData triggerData)
    {
      // Always sent with CommanderTrigger importance, to the team of the series.
      QueueRequest(new ClientMusicCommand.Request
      {
        TeamId = teamId,
        Type = triggerData.Type,
        Importance = MusicImportance.CommanderTrigger
      });
    }
    
    private void HandleStoryActorTrigger(StoryActorTriggerData triggerData, int teamId)
    {
      QueueRequest(new StoryActorCommand.Request
      {
        TeamId = teamId,
        Identifier = triggerData.Identifier,
        IsVisible = triggerData.IsVisible,
        SuppressEffect = triggerData.SuppressEffect
      });
    }

    private void HandleAutoSaveTrigger(AutoSaveTriggerData triggerData, int teamId)
    {
      QueueRequest(new AutoSaveCommand.Request { TeamId = teamId });
    }

    private void HandleStoryObjectiveTrigger(StoryObjectiveTriggerData triggerData, int triggerIndex, TriggerContainer container)
    {
      // Unlike the reward and penalty handlers, the objective request is queued before the
      // TriggerExecuted response.
      QueueRequest(StoryObjectiveCommand.Request.CreateFromTriggerData(container.teamId, triggerData));
      SendTriggerExecuted(container.interactorData, container.entityData, container.commanderData, triggerIndex, container.triggerSource, container.randomSeed, container.clients);
    }
    
    private void HandleGameOverTrigger(GameOverTriggerData triggerData, int teamId, int[] clients)
    {
      // Victory is credited to the team's whole partnership; defeat is recorded for the team
      // alone.
      if (triggerData.isVictory)
      {
        var partnershipState = _facade.Teams.GetPartnershipByTeamId(teamId);
        QueueRequest(new WinConditionCompletedCommand.Request(
            partnershipState.Id, 
            AdventureWinCondition.Trigger,
            triggerData.text));
      }
      else
      {
        QueueRequest(new LoseConditionFulfilledCommand.Request(teamId, LoseConditionType.Trigger, triggerData.text));
      }
    }

    /// <summary>
    /// Missing entity or commander data is sent as -1, with a zero vector position. The response
    /// goes to the listed clients and also runs on the server.
    /// </summary>
    private void SendTriggerExecuted(
      InteractorData interactorData,
      TriggerEntityData entityData,
      TriggerCommanderData commanderData,
      int triggerIndex,
      TriggerExecutedCommand.TriggerSource triggerSource,
      int randomSeed,
      int[] clients)
    {
      // With no clients, the response is skipped and an error is logged; commands queued before or
      // after it are kept.
      if (clients == null || clients.Length == 0)
      {
        Debug.LogError($"Trying to execute a trigger without sending it to clients. Seems like there's an AI who stepped on the trigger. triggerSource:{triggerSource}. Commander id:" + interactorData.InteractorId);
        return;
      }
      
      QueueResponse(new TriggerExecutedCommand.Response
      {
        InteractingCommanderId = interactorData.InteractorId,
        InteractingCommanderTeamId = interactorData.InteractorTeamId,
        TriggerEntityId = entityData?.MapEntityId ?? -1,
        TriggerCommanderId = commanderData?.CommanderId ?? -1,
        TriggerCommanderPosition = commanderData?.Position ?? Vector2Int.zero,
        TriggerCommanderTeamId = commanderData?.TeamId ?? -1,
        SerializedTriggerData = commanderData?.TriggerData,
        TriggerIndex = triggerIndex,
        Source = triggerSource,
        RandomSeed = randomSeed
      },
      ResponseProcessType.SendToClients | ResponseProcessType.ExecuteOnServer, clients);
    }

    // Always forward methods to the top of the stack with commands (we shouldn't access queue's directly)
    private void QueueResponse(ICommandResponse response, ResponseProcessType processType, int[] clients = null)
    {
      // clients defaults to null, which is how the completion response in ExecuteTriggers is
      // queued.
      _commandContainers.Peek().QueueResponse(response, processType, clients);
    }

    private void QueueRequest(ICommandRequest request)
    {
      _commandContainers.Peek().QueueRequest(request);
    }
  }
}
