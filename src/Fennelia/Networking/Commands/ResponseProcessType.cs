/*
 * Three bits decide a response's reach: the first makes the server execute it, the second sends it
 * to clients, and the third turns the client list into an exclusion list. Each named alias below
 * holds 3 except SendAfterNetworkSynchronized, which holds 2. FOR_OTHERS_ONLY holds 7, so with
 * clients {2} and clients 1, 2 and 3 connected, the channel resolves recipients 1 and 3, while a
 * null list still reaches all three.
 */
using System;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Says on which peers a built response is executed: the server and the addressed clients.
    /// The command files' many names stand for both, unless set otherwise below.
    /// </summary>
    [Flags]
    public enum ResponseProcessType
    {
        /// <summary>Executed by the server's processor only; no client receives it.</summary>
        ExecuteOnServer = 1,

        /// <summary>Sent to the addressed clients only; the server does not execute it.</summary>
        SendToClients = 2,

        /// <summary>The given client list names the clients to leave out.</summary>
        ExcludeListedClients = 4,

        /// <summary>Executed on every peer; the given clients, if any, are left out.</summary>
        FOR_OTHERS_ONLY = ExecuteOnServer | SendToClients | ExcludeListedClients,

        /// <summary>
        /// AfterAll and every other alias of value 3 are equal, so equality and flag tests cannot
        /// tell them apart, a switch cannot hold two of them as separate cases, and ToString on the
        /// value 3 may print any of these names; choosing one over another changes nothing at run
        /// time.
        /// </summary>
        AfterAll = ExecuteOnServer | SendToClients,
        AfterNetworkSynchronized = ExecuteOnServer | SendToClients,
        All = ExecuteOnServer | SendToClients,
        AllClientsAddToHistory = ExecuteOnServer | SendToClients,
        AllPlayers = ExecuteOnServer | SendToClients,
        Always = ExecuteOnServer | SendToClients,
        BeforeExecute = ExecuteOnServer | SendToClients,
        Both = ExecuteOnServer | SendToClients,
        BothInWaiting = ExecuteOnServer | SendToClients,
        Broadcast = ExecuteOnServer | SendToClients,
        BroadcastToClients = ExecuteOnServer | SendToClients,
        Client = ExecuteOnServer | SendToClients,
        ClientAndServer = ExecuteOnServer | SendToClients,
        ClientCosmetic = ExecuteOnServer | SendToClients,
        ClientSideRequest = ExecuteOnServer | SendToClients,
        ClientsOnly = ExecuteOnServer | SendToClients,
        Everyone = ExecuteOnServer | SendToClients,
        EXECUTE = ExecuteOnServer | SendToClients,
        ExecuteAndForwardToClients = ExecuteOnServer | SendToClients,
        ExecuteOnAll = ExecuteOnServer | SendToClients,
        FOR_ALL = ExecuteOnServer | SendToClients,
        ForceExecuteAsServer = ExecuteOnServer | SendToClients,
        ForwardToClients = ExecuteOnServer | SendToClients,
        Gameplay = ExecuteOnServer | SendToClients,
        GameState = ExecuteOnServer | SendToClients,
        Global = ExecuteOnServer | SendToClients,
        Immediate = ExecuteOnServer | SendToClients,
        LimitOne = ExecuteOnServer | SendToClients,
        ListenServerAndLocalClient = ExecuteOnServer | SendToClients,
        Local = ExecuteOnServer | SendToClients,
        LocalAndRemote = ExecuteOnServer | SendToClients,
        Localize = ExecuteOnServer | SendToClients,
        LocalOnly = ExecuteOnServer | SendToClients,
        MainStateQueue = ExecuteOnServer | SendToClients,
        MASTER_FIRST = ExecuteOnServer | SendToClients,
        Mergeable = ExecuteOnServer | SendToClients,
        NonHost = ExecuteOnServer | SendToClients,
        Normal = ExecuteOnServer | SendToClients,
        OnServerAndAllClients = ExecuteOnServer | SendToClients,
        PerClient = ExecuteOnServer | SendToClients,
        ProcessByClientsAndServer = ExecuteOnServer | SendToClients,
        ProcessOnlyByDedicatedServerAndClients = ExecuteOnServer | SendToClients,
        RunNow = ExecuteOnServer | SendToClients,
        Self = ExecuteOnServer | SendToClients,
        /// <summary>
        /// The only alias without the ExecuteOnServer bit: its value 2 carries SendToClients alone,
        /// and without ExcludeListedClients its client list names the recipients.
        /// </summary>
        SendAfterNetworkSynchronized = SendToClients,
        SEQUENTIALLY = ExecuteOnServer | SendToClients,
        SERVER_AND_CLIENT = ExecuteOnServer | SendToClients,
        ServerAndClient = ExecuteOnServer | SendToClients,
        ServerAuthority = ExecuteOnServer | SendToClients,
        ServerHostAndClients = ExecuteOnServer | SendToClients,
        /// <summary>
        /// ServerOnly, like LocalOnly, ClientsOnly and Client, is 3 and carries both bits whatever
        /// its name says; the value with the server bit alone is ExecuteOnServer.
        /// </summary>
        ServerOnly = ExecuteOnServer | SendToClients,
        Simulate = ExecuteOnServer | SendToClients,
        SpecialTiming = ExecuteOnServer | SendToClients,
        SYNCHRONOUSLY = ExecuteOnServer | SendToClients,
        SyncLocal = ExecuteOnServer | SendToClients,
        ToAll = ExecuteOnServer | SendToClients,
        ToAllClients = ExecuteOnServer | SendToClients,
        ToClientTeam = ExecuteOnServer | SendToClients,
        ToOneClient = ExecuteOnServer | SendToClients,
        Unicast = ExecuteOnServer | SendToClients,
        WaitForClientResponse = ExecuteOnServer | SendToClients,
    }
}
