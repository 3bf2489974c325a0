using System.Collections.Generic;
using System.Linq;
using Bitwave.Platform;
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Client.UI
{
/// <summary>
/// Resolves team display names, preferring platform user names and appending a number in
/// parentheses when several active players share the same name.
/// </summary>
public class PlatformNameManager : IPlatformNameManager
{
    #region Nested Structures

    /// <summary>
    /// DuplicateNumber is the zero-based position among mappings with the same original name; 0
    /// means no suffix is shown.
    /// </summary>
    private class NameMapping
    {
        public int TeamId;
        public NativeUserID UserID;
        public DecoratedUserName DecoratedUserName;
        public int DuplicateNumber;
    }

    #endregion
    
    #region Member Fields

    private ILavaNetManager _lavaNetManager;
    private readonly IPlatformUtility _platformUtility;
    private readonly IUserRelationshipManager _userRelationshipManager;
    private OffNetworkUserID _invalidUserId;

    #endregion

    #region Construction
    public PlatformNameManager(ILavaNetManager lavaNetManager, IPlatformUtility platformUtility, IUserRelationshipManager userRelationshipManager)
    {
        _lavaNetManager = lavaNetManager;
        _platformUtility = platformUtility;
        _userRelationshipManager = userRelationshipManager;
        _invalidUserId = OffNetworkUserID.InvalidCache.Get("invalid-local-user");
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Get the name to display for a simple team we have access to
    /// </summary>
    /// <param name="teamState">The team of interest</param>
    /// <returns>The user's name if it is known, otherwise the stored team name, followed by a duplicate number where needed</returns>
    public string GetName(ITeamState teamState)
    {
        // Neutral teams always show their stored name with no lookup or numbering.
        bool isNeutral = teamState.GetIsNeutral();

        if (isNeutral)
        {
            return teamState.StoredName;
        }

        return GetOnlineName(GetNativeIDForTeam(teamState),
                             teamState.StoredName,
                             GetNameMappingsForAdventure(),
                             teamState.Id,
                             teamState.AiMode == AiMode.On);
    }

    /// <summary>
    /// Get the name for a team in the pre-game lobby as opposed to an adventure
    /// </summary>
    /// <param name="lobbyTeamState">The team to display</param>
    /// <returns>The user's name if it is known, otherwise the stored team name, followed by a duplicate number where needed</returns>
    public string GetName(ILobbyTeamState lobbyTeamState)
    {
        return GetOnlineName(GetNativeIDForTeam(lobbyTeamState), lobbyTeamState.StoredName,
                             GetNameMappingsForLobby(), lobbyTeamState.Id, lobbyTeamState.AiMode == AiMode.On);
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// AI teams always use the stored name even if a user is attached; the mappings are renumbered
    /// on every call, so the suffix follows the current set of teams.
    /// </summary>
    private string GetOnlineName(NativeUserID nativeId, string storedName,
                                 List<NameMapping> nameMappings,
                                 int teamId, bool isAi)
    {
        string decoratedName = storedName;
        
        if (!isAi && TryGetStoredUserName(nativeId, out DecoratedUserName decoratedSenderName))
        {
            decoratedName = decoratedSenderName.ToString();
        }
        
        SortAndAnnotateNameMappings(nameMappings);
        NameMapping mapping = GetNameMappingForTeam(teamId, nativeId, nameMappings);

        // For example, two players both named "Ana" get numbers 0 and 1, so the second is shown as
        // "Ana (1)".
        if (ShouldShowDuplicateNumber(mapping.DuplicateNumber, nativeId))
        {
            decoratedName += $" ({mapping.DuplicateNumber})";
        }

        return decoratedName;
    }

    private bool ShouldShowDuplicateNumber(int duplicateNumber, NativeUserID nativeUserID)
    {
        // A number of 0 belongs to the first entry in a name group, which is shown without a
        // suffix.
        bool isOffline = duplicateNumber <= 0;
        
        if (isOffline)
        {
            return false;
        }
        
        NativeUserID localUserID = _platformUtility.PrimaryUserNetworkID;

        // Without a primary platform user, the local id is taken from the current game's own
        // network player; if nothing is found an invalid id is used that matches no real user.
        if (localUserID == null)
        {
            if (_lavaNetManager.currentGame != null)
            {
                var player = _lavaNetManager.currentGame.GetNetworkPlayer(_lavaNetManager.currentGame.client.ClientID);
                localUserID = player != null ? _platformUtility.TryParseFromString(player.userID) : _invalidUserId;
            }
            else
            {
                localUserID = _invalidUserId;
            }
        }

        // When unrestricted content is not allowed, the local user never sees a number on their
        // own name.
        bool itsEveryone = !_platformUtility.CanPlayWithUnrestrictedContent();
        
        if (itsEveryone && localUserID == nativeUserID)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Look up where in the map everyone is to determine their relative position in the list
    /// </summary>
    /// <param name="teamId">The team we want the name for</param>
    /// <param name="nativeUserID">The user inside that team, used for sorting</param>
    /// <param name="source">The sorted list of mappings we will look within to resolve</param>
    /// <returns>The name mapping for grouping names together</returns>
    private NameMapping GetNameMappingForTeam(int teamId, NativeUserID nativeUserID, List<NameMapping> source)
    {
        // A team not in the source list gets a new mapping with DuplicateNumber 0, so it never
        // shows a suffix.
        NameMapping mapping = source.FirstOrDefault(x => x.UserID == nativeUserID && x.TeamId == teamId);
        DecoratedUserName decoratedUserName = default;

        if (mapping == null)
        {
            TryGetStoredUserName(nativeUserID, out decoratedUserName);
        }

        if (mapping == null)
        {
            mapping = new NameMapping
            {
                TeamId = teamId,
                DecoratedUserName = decoratedUserName,
                UserID = nativeUserID,
                DuplicateNumber = default
            };
        }

        return mapping;
    }

    /// <summary>
    /// Group the name mappings by name and number the duplicates, ordered by user id and then by team id
    /// </summary>
    /// <param name="mappings">List of players and data about them</param>
    private void SortAndAnnotateNameMappings(List<NameMapping> mappings)
    {
        IEnumerable<IGrouping<string, NameMapping>> duplicateNames =
            mappings.GroupBy(x => string.IsNullOrEmpty(x.DecoratedUserName.OriginalName)
                                      ? string.Empty
                                      : x.DecoratedUserName.OriginalName);

        foreach (IGrouping<string, NameMapping> dup in duplicateNames)
        {
            // Ordering by user id string and then team id makes the numbering stable across calls,
            // with a null id ordering as an empty string.
            var annotated = dup
                           .OrderBy(x => x.UserID != null ? x.UserID.StringValue : string.Empty)
                           .ThenBy(keySelector: x => x.TeamId);

            int duplicateNumber = 0;

            foreach (NameMapping nameMapping in annotated)
            {
                nameMapping.DuplicateNumber = duplicateNumber;
                duplicateNumber++;
            }
        }
    }

    /// <summary>
    /// Get all the online names in a lobby
    /// </summary>
    private List<NameMapping> GetNameMappingsForLobby()
    {
        var list = new List<NameMapping>();

        if (_lavaNetManager.currentGame != null)
        {
            ICommonLobbyFacade lobby = _lavaNetManager.currentGame.client.Context.GetInstance<ICommonLobbyFacade>();

            foreach (ILobbyTeamState teamState in lobby.AllTeams)
            {
                // A lobby team counts only if AI mode is not Off or a client holds it; empty slots
                // are left out of numbering.
                bool isActive = teamState.AiMode != AiMode.Off || lobby.HasClient(teamState.Id);
                
                if (isActive)
                {
                    list.Add(CreateMapping(GetNativeIDForTeam(teamState), teamState.Id, teamState.StoredName, teamState.AiMode == AiMode.On));   
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Get all the online names playing the adventure
    /// </summary>
    private List<NameMapping> GetNameMappingsForAdventure()
    {
        var list = new List<NameMapping>();

        if (_lavaNetManager.currentGame != null)
        {
            ICommonAdventureFacade adventure = _lavaNetManager.currentGame.client.Context.GetInstance<ICommonAdventureFacade>();

            foreach (ITeamState team in adventure.Teams.All)
            {
                list.Add(CreateMapping(GetNativeIDForTeam(team), team.Id, team.StoredName, team.AiMode == AiMode.On));
            }
        }

        return list;
    }

    private NameMapping CreateMapping(NativeUserID nativeUserID, int teamId, string storedName, bool isAi)
    {
        TryGetStoredUserName(nativeUserID, out DecoratedUserName decoratedUserName);
        
        var mapping = new NameMapping
        {
            TeamId = teamId,
            UserID = nativeUserID,
            DecoratedUserName = decoratedUserName
        };

        bool hasInvalidName = string.IsNullOrEmpty(mapping.DecoratedUserName.OriginalName);
        
        // AI teams and users with no resolvable name are grouped under their stored team name
        // instead.
        if (hasInvalidName || isAi)
        {
            mapping.DecoratedUserName.OriginalName = storedName;
        }

        return mapping;
    }

    private bool TryGetStoredUserName(NativeUserID nativeUserID, out DecoratedUserName decoratedUserName)
    {
        decoratedUserName = default;
        bool wasResolved = false;

        //Only registered users or the local primary user have a stored name
        if (_userRelationshipManager.IsRegistered(nativeUserID) || _platformUtility.PrimaryUserNetworkID == nativeUserID)
        {
            decoratedUserName = _userRelationshipManager.GetDisplayUserName(nativeUserID);
            wasResolved = true;
        }

        return wasResolved;
    }

    /// <summary>
    /// Resolve the native user id associated with a team state using the lobby
    /// </summary>
    /// <param name="teamState">The game network team state proxy</param>
    /// <returns>A native user ID which might be invalid, but may be online or offline</returns>
    private NativeUserID GetNativeIDForTeam(ILobbyTeamState teamState)
    {
        // Both lookups require an active game and throw otherwise, so GetName can only be called
        // during a game.
        if (_lavaNetManager.currentGame == null)
        {
            throw new System.InvalidOperationException($"Cannot retrieve a native user id if a game is not currently active");
        }
        
        //Resolve the native user ID
        var lobby = _lavaNetManager.currentGame.client.Context.GetInstance<ICommonLobbyFacade>();
        var clientId = lobby.GetClientForTeam(teamState.Id);
        
        return GetNativeIdForClient(clientId);
    }

    /// <summary>
    /// Find the native user ID for a team in the currently active adventure
    /// </summary>
    /// <param name="teamState">The team to search for</param>
    /// <returns>The native user ID</returns>
    private NativeUserID GetNativeIDForTeam(ITeamState teamState)
    {
        if (_lavaNetManager.currentGame == null)
        {
            throw new System.InvalidOperationException($"Cannot retrieve a native user id if a game is not currently active");
        }
        
        //Resolve the native user ID
        var adventure = _lavaNetManager.currentGame.client.Context.GetInstance<ICommonAdventureFacade>();
        var clientId = adventure.Teams.GetClientForTeam(teamState.Id);
        
        return GetNativeIdForClient(clientId);
    }

    private NativeUserID GetNativeIdForClient(int clientId)
    {
        var netPlayer = _lavaNetManager.currentGame.GetNetworkPlayer(clientId);

        // A client without a network player maps to the shared invalid id instead of null.
        if (netPlayer == null)
        {
            //player may not be in the game
            return _invalidUserId;
        }

        return _platformUtility.TryParseFromString(netPlayer.userID);
    }
    #endregion
}
}
