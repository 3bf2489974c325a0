using System;
using System.Collections.Generic;
using System.Linq;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Connects the server's command processor with the client processors in the same process.
    /// </summary>
    public class LocalCommandChannel
    {
        /// <summary>
        /// The channel used by processors that were created without one.
        /// </summary>
        public static LocalCommandChannel Default { get; } = new LocalCommandChannel();

        private const int ServerClientId = -1;

        private readonly List<IClientCommandProcessor> _clients = new List<IClientCommandProcessor>();
        private IServerCommandProcessor _server;
        private int _nextClientId = 1;

        /// <summary>
        /// Give every receiver its own copy of each message, as a real transfer would.
        /// </summary>
        public bool CopyMessages { get; set; } = true;

        public Action<int> OnClientConnected { get; set; }
        public Action<int> OnClientDisconnected { get; set; }
        public Action OnServerChanged { get; set; }

        public bool HasServer => _server != null;

        /// <summary>
        /// Connected client ids, master client first, then in order of connection.
        /// </summary>
        public IReadOnlyList<int> ClientIds => _clients.Select(c => c.ClientID).ToList();

        /// <summary>
        /// The hosting client's id, or -1 when no client is connected.
        /// </summary>
        public int MasterClientId => _clients.Count > 0 ? _clients[0].ClientID : -1;

        public void RegisterServer(IServerCommandProcessor server)
        {
            if (_server == server)
            {
                return;
            }

            _server = server;
            OnServerChanged?.Invoke();
        }

        public void UnregisterServer(IServerCommandProcessor server)
        {
            if (_server != server)
            {
                return;
            }

            _server = null;
            OnServerChanged?.Invoke();
        }

        /// <summary>
        /// Hands out the next client id. The client joins the channel with RegisterClient.
        /// </summary>
        public int ReserveClientId()
        {
            return _nextClientId++;
        }

        public void RegisterClient(IClientCommandProcessor client)
        {
            if (_clients.Contains(client))
            {
                return;
            }

            _clients.Add(client);
            OnClientConnected?.Invoke(client.ClientID);
        }

        public void UnregisterClient(IClientCommandProcessor client)
        {
            if (_clients.Remove(client))
            {
                OnClientDisconnected?.Invoke(client.ClientID);
            }
        }

        /// <summary>
        /// Delivers a client's request to the server. Returns the transfer size in bytes, or -1
        /// when no server is connected and the request was dropped.
        /// </summary>
        public int SendToServer(int clientId, ICommandRequest request)
        {
            if (_server == null)
            {
                UnityEngine.Debug.LogError($"[Commands] No server is connected; the request {request.GetType().FullName} from client {clientId} is dropped.");
                return -1;
            }

            int byteCount = 0;
            ICommandRequest delivered = CopyMessages ? CommandMessageCopier.Copy(request, out byteCount) : request;
            _server.ReceiveRequest(clientId, delivered);
            return byteCount;
        }

        /// <summary>
        /// Delivers a response to the given connected clients, in the order given.
        /// </summary>
        public void SendToClients(ICommandResponse response, IEnumerable<int> clientIds)
        {
            foreach (int clientId in clientIds.ToList())
            {
                IClientCommandProcessor client = _clients.FirstOrDefault(c => c.ClientID == clientId);
                if (client == null)
                {
                    continue;
                }

                ICommandResponse delivered = CopyMessages ? CommandMessageCopier.Copy(response, out _) : response;
                // A client's failure is its own, as over a network: it is logged there and the
                // server's processing goes on.
                try
                {
                    client.ReceiveResponse(delivered);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// The clients a response goes to; the master client comes first.
        /// </summary>
        public List<int> ResolveRecipients(ResponseProcessType processType, int[] clients)
        {
            List<int> connected = _clients.Select(c => c.ClientID).ToList();

            if (clients == null)
            {
                return connected;
            }

            if ((processType & ResponseProcessType.ExcludeListedClients) != 0)
            {
                return connected.Where(id => !clients.Contains(id)).ToList();
            }

            // A list naming the server's own id (-1) addresses every client.
            if (clients.Contains(ServerClientId))
            {
                return connected;
            }

            return connected.Where(id => clients.Contains(id)).ToList();
        }
    }
}
