using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;
using Color = UnityEngine.Color;

namespace SongsOfConquest.Common.Chat
{
    [Serializable]
    public struct ChatMessage
    {
        public int SenderClientId;
        public string SenderPlayerName;
        public int SenderTeamId;
        public string SenderTeamName;
        public Color SenderTeamColor;
        public int[] RecipientTeamsIds;
        public string Message;

        public ChatMessageType Type;

        /// <summary>
        /// Client id -1 marks a message built by the server itself rather than by a player.
        /// </summary>
        public bool IsFromServer()
        {
            return SenderClientId == -1;
        }
    }

    public class TeamChatContainer
    {
        public int TeamId { get; }
        
        private bool _hasUnreadMessages = false;
        public bool HasUnreadMessages => _hasUnreadMessages;
        public int MessageCount => _listOfMessages.Count;

        private readonly List<ChatMessage> _listOfMessages = new List<ChatMessage>(32);

        public TeamChatContainer(int teamId)
        {
            TeamId = teamId;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, and marks everything as read.
        /// </summary>
        public void ReadMessages(List<ChatMessage> messages)
        {
            _hasUnreadMessages = false;
            
            messages.AddRange(_listOfMessages);
        }

        /// <summary>
        /// Keeps only the newest 32 messages; the oldest ones are dropped from the front.
        /// </summary>
        public void AddMessage(ChatMessage msg, bool updateUnreadMessages)
        {
            _listOfMessages.Add(msg);

            const int MAX_MESSAGES = 32;
            
            while (_listOfMessages.Count > MAX_MESSAGES)
                _listOfMessages.RemoveAt(0);

            // Passing false still stores the message but leaves the unread flag as it was.
            if (updateUnreadMessages)
                _hasUnreadMessages = true;
        }
    }
    
    public class ChatCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int SenderTeamId;
            public ChatMessageType Type;
            public string Message;
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ITeamManager _teamManager;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Team id -1 is a server broadcast and skips every team and ownership check.
                if(request.SenderTeamId == -1)
                    return Succeed();
                
                ITeam senderTeam = _teamManager.Get(request.SenderTeamId);
                if (senderTeam == null)
                    return Fail();
                
                // Computer-controlled teams may only speak through requests created by the server.
                if (senderTeam.IsComputerControlled && !info.isServerCreatedRequest)
                    return Fail();
                
                if (!IsSenderAllowed(request.SenderTeamId, clientID))
                    return Fail();
                
                return Succeed();
            }

            private bool IsSenderAllowed(int senderTeamId, int clientID)
            {
                // Computer-controlled teams count as allowed for any client; the check above
                // already limits them to server-created requests.
                return _teamManager.Get(senderTeamId).IsComputerControlled || _teamManager.Get(senderTeamId).ControlledByClient(clientID);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ITeamManager _teamManager;
            [Inject] private IPlayerManager _playerManager;
            [Inject] private ITeamColorManifest _teamColorManifest;
            [Inject] private IPartnershipProvider _partnershipProvider;

            protected override void Build(Request request, int clientID)
            {
                ITeam team = request.SenderTeamId == -1 ? null : _teamManager.Get(request.SenderTeamId);
                bool isComputerControlled = team?.IsComputerControlled ?? false;
                // A request with no client is shown as "Server" unless it speaks for a computer
                // team, which keeps its own name and color.
                bool senderIsServer = clientID == -1 && !isComputerControlled;
                string serverName = "Server";
                
                Color teamColor =
                    (team == null || senderIsServer) ?
                        Color.white :
                        _teamColorManifest.GetTeamColor(team.Color).Primary;
                
                // A server broadcast is forced to All, since there is no team whose allies could
                // receive it.
                if (request.SenderTeamId == -1)
                {
                    request.Type = ChatMessageType.All;
                }

                switch (request.Type)
                {
                    case ChatMessageType.All:
                        Add(Build(), ResponseProcessType.ProcessByClientsAndServer);
                        break;

                    case ChatMessageType.Allies:
                        // The list includes the sender's own team, so allied messages also reach
                        // the sender.
                        ITeam[] partners = GetAllPartnerTeamsOf(request.SenderTeamId);
                        Add(
                            Build(recipientTeamsIds: partners.Select(x => x.TeamID).ToArray()),
                            ResponseProcessType.ProcessOnlyByDedicatedServerAndClients,
                            partners.Select(x => x.Client).Distinct().ToArray()
                        );
                        break;
                    
                    default:
                        // Any new message type must get a case here, or building its response
                        // throws.
                        throw new NotImplementedException($"Missing implementation for {request.Type}");
                }
                
                ITeam[] GetAllPartnerTeamsOf(int teamId)
                {
                    return _teamManager.All.Where(x => x.TeamID == teamId || _partnershipProvider.IsInPartnership(teamId, x.TeamID)).ToArray();
                }
                
                ChatCommand.Response Build(int[] recipientTeamsIds = null)
                {
                    var response = new ChatCommand.Response();
                    response.Message = new ChatMessage()
                    {
                        SenderClientId = clientID,
                        SenderPlayerName = senderIsServer ? serverName : _playerManager.Get(clientID)?.Name,
                        SenderTeamId = senderIsServer ? -1 : request.SenderTeamId,
                        SenderTeamName = senderIsServer ? serverName : team?.Name,
                        SenderTeamColor = teamColor,
                        RecipientTeamsIds = recipientTeamsIds,
                        Message = request.Message,
                        Type = senderIsServer ? ChatMessageType.All : request.Type
                    };
                    return response;
                }
            }
        }

        public class Response : ICommandResponse
        {
            public ChatMessage Message;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private IChatSystem _chatSystem;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                _chatSystem.ProcessMessage(response.Message);
            }
        }
    }

    public abstract class AbstractChatSystem : IChatSystem, IInitializable, IDisposable
    {
        public Action<int, ChatMessage> OnTeamReceivedMessage { get; set; }
        
        [Inject] private readonly ICommandProcessor _commandProcessor;
        [Inject] private readonly IPlatformNameManager _platformNameManager;
        [Inject] private readonly Bitwave.Platform.IPlatformManager _platformManager;
        [Inject] private readonly IPlatformUtility _platformUtility;
        [Inject] private readonly IGame _game;
        // Optional: outside an adventure (in the lobby) no adventure facade is bound.
        [InjectOptional] private readonly ICommonAdventureFacade _facade;
        [Inject] private readonly IUserRelationshipManager _userRelationshipManager;

        private readonly List<TeamChatContainer> _containers = new List<TeamChatContainer>();
        private readonly System.Threading.CancellationTokenSource _ctsOnDispose = new System.Threading.CancellationTokenSource();
        private bool _processing = false;

        public void Initialize()
        {
        }

        public void Dispose()
        {
            _containers.Clear();
            _ctsOnDispose.Cancel();
        }

        public void ProcessMessage(ChatMessage message)
        {
            const int MAX_ATTEMPTS = 3;
            ProcessMessageTask(message, MAX_ATTEMPTS, _ctsOnDispose.Token).Forget();
        }

        private async UniTaskVoid ProcessMessageTask(ChatMessage message, int attempts, System.Threading.CancellationToken cancellationToken)
        {
            // Messages are cut to 60 characters again on receipt, because the sending-side cut
            // does not cover requests from other sources.
            if (message.Message.Length > 60)
                message.Message = message.Message.Substring(0, 60);

            // Messages are handled one at a time so their order is kept while profanity masking
            // awaits; a cancelled wait leaves the flag untouched.
            await UniTask.WaitWhile(() => _processing, cancellationToken: cancellationToken);
            _processing = true;
            
            // Up to the given number of attempts, with a 2-second unscaled pause after each one,
            // including after a success.
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    await ProcessMessageTask(message, cancellationToken);
                    break;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning($"Exception when processing chat message: {e.Message}. Will {(i == attempts - 1 ? "not attempt again." : $"attempt processing again soon ({i+1}/{attempts}).")}");
                }

                await UniTask.WaitForSeconds(2, true, cancellationToken: cancellationToken);
            }

            // Skipped if the pause is cancelled on dispose, so the flag would stay set; disposal
            // ends the system anyway.
            _processing = false;
        }

        private async UniTask ProcessMessageTask(ChatMessage message, System.Threading.CancellationToken cancellationToken)
        {
            INetworkPlayer player = _game.GetNetworkPlayer(message.SenderClientId);
            Bitwave.Platform.NativeUserID userId = null;

            if (!string.IsNullOrEmpty(player?.userID))
            {
                userId = _platformUtility.TryParseFromString(player?.userID);
            }

            // Permission and mute checks only apply to senders the platform recognizes; unknown or
            // server senders pass straight through.
            if (userId != null && _userRelationshipManager.IsRegistered(userId))
            {
                if (!_userRelationshipManager.HasPermission(userId, Bitwave.Platform.UserPermission.InComms, out _))
                    return;

                if (_userRelationshipManager.IsMutedLocally(userId))
                    return;
            }

            if (_platformManager.SupportsFeature(Bitwave.Platform.PlatformFeature.Profanity))
            {
                var result = await _platformManager.MaskProfanity(message.Message, new Bitwave.Platform.MaskProfanityParameters
                {
                    SourceUserID = userId,
                    ProfanityContext = Bitwave.Platform.ProfanityContext.INGAME
                }, cancellationToken);
                message.Message = result.ResultString;
            }

            var team = message.SenderTeamId == -1 || _facade == null ? null : _facade.Teams.Get(message.SenderTeamId);
            if (team != null)
            {
                // The shown name is replaced by the platform's name for the team, whatever the
                // server sent.
                message.SenderPlayerName = _platformNameManager.GetName(team);
            }

            // The sender's own messages never raise the unread flag on this machine.
            bool localClientIsSender = _game.client.ClientID == message.SenderClientId;

            // No recipients means a broadcast: it is stored for team -1 and teams 0 to 7, nine
            // containers in all.
            if (message.RecipientTeamsIds == null || message.RecipientTeamsIds.Length == 0)
            {
                for (int j = -1; j < 8; j++)
                {
                    GetChatContainer(j).AddMessage(message, !localClientIsSender);

                    OnTeamReceivedMessage?.Invoke(j, message);
                }

                return;
            }

            for (int i = 0; i < message.RecipientTeamsIds.Length; i++)
            {
                GetChatContainer(message.RecipientTeamsIds[i]).AddMessage(message, !localClientIsSender);

                OnTeamReceivedMessage?.Invoke(message.RecipientTeamsIds[i], message);
            }
        }

        protected void SendMessage(string message, int senderTeamId, ChatMessageType type)
        {
            if (message.Length > 60)
                message = message.Substring(0, 60);

            _commandProcessor.SendRequest(new ChatCommand.Request()
            {
                Message = message,
                SenderTeamId = senderTeamId,
                Type = type
            });
        }

        /// <summary>
        /// Creates a container on first use, so any team id, even an unknown one, gets an empty
        /// history instead of null.
        /// </summary>
        protected TeamChatContainer GetChatContainer(int teamId)
        {
            for (int i = 0; i < _containers.Count; i++)
            {
                if (_containers[i].TeamId == teamId)
                    return _containers[i];
            }

            var newContainer = new TeamChatContainer(teamId);
            _containers.Add(newContainer);
            return newContainer;
        }
    }

    public class ServerChatSystem : AbstractChatSystem, IServerChatSystem
    {
        /// <summary>
        /// Defaults to -1, which the validator treats as a server broadcast.
        /// </summary>
        public void SendMessageToAll(string message, int senderTeamId = -1)
        {
            SendMessage(message, senderTeamId, ChatMessageType.All);
        }

        public void SendMessageToTeam(string message, int teamId)
        {
            SendMessage(message, teamId, ChatMessageType.Allies);
        }
    }

    public class ClientChatSystem : AbstractChatSystem, IClientChatSystem
    {
        public Action ToggleChat { get; set; }
        public Action OnChatOpened { get; set; }

        public void SendMessageToAll(string message, int senderTeamId)
        {
            SendMessage(message, senderTeamId, ChatMessageType.All);
        }

        public void SendMessageToAllies(string message, int senderTeamId)
        {
            SendMessage(message, senderTeamId, ChatMessageType.Allies);
        }

        public void GetMessagesForTeam(int teamId, List<ChatMessage> messages)
        {
            GetChatContainer(teamId).ReadMessages(messages);
        }

        public bool HasTeamUnreadMessages(int teamId)
        {
            return GetChatContainer(teamId).HasUnreadMessages;
        }
    }
}
