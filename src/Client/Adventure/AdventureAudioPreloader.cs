/*
 * Loads the sound banks for the factions of every team on the adventure map when the object is
 * initialized, and unloads them when it is disposed. Loading goes through each team's faction
 * visual definition, collects its adventure sound banks, removes duplicates, records them and
 * loads each one synchronously. Unloading walks that same record, so only banks loaded by this
 * instance are released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Sound;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
  public class AdventureAudioPreloader : IInitializable, IDisposable
  {
    // Fields
    private IClientAdventureFacade _clientAdventureFacade;
    private IFactionLookup _factionLookup;
    private IWwiseSoundBankLoader _soundBankLoader;
    /// <summary>
    /// Banks this instance has loaded and not yet unloaded; unloading relies on this list, not on
    /// the factions in play.
    /// </summary>
    private List<SoundBankType> _loadedSoundBanks = new List<SoundBankType>();

    // Lifecycle
    [Inject]
    public AdventureAudioPreloader(IClientAdventureFacade clientAdventureFacade, IFactionLookup factionLookup, IWwiseSoundBankLoader soundBankLoader)
    {
      _clientAdventureFacade = clientAdventureFacade;
      _factionLookup = factionLookup;
      _soundBankLoader = soundBankLoader;
    }

    // Interface - IInitializable
    public void Initialize()
    {
      LoadAllFactionSoundBanks();
    }

    // Interface - IDisposable
    public void Dispose()
    {
      UnloadAllFactionSoundBanks();
    }

    // Helper
    private void LoadAllFactionSoundBanks()
    {
      // Releases banks from any earlier load first, so a repeated call cannot leave banks loaded
      // that are no longer tracked.
      UnloadAllFactionSoundBanks();

      var soundBanks = new List<SoundBankType>();

      foreach (var team in _clientAdventureFacade.Teams.All)
      {
        soundBanks.AddRange(_factionLookup.GetFactionVisualDefinition(team.FactionIndex).AdventureSoundBanks);
      }

      // Teams sharing a faction, or factions sharing a bank, would otherwise load a bank twice;
      // for example, teams of factions A, A and B giving banks [x, y, x, y, z] keep [x, y, z].
      _loadedSoundBanks.AddRange(soundBanks.Distinct());

      for (int i = 0; i < _loadedSoundBanks.Count; i++)
      {
        _soundBankLoader.LoadBankSync(_loadedSoundBanks[i]);
      }
    }

    private void UnloadAllFactionSoundBanks()
    {
      for (int i = 0; i < _loadedSoundBanks.Count; i++)
      {
        _soundBankLoader.UnloadBank(_loadedSoundBanks[i]);
      }

      // Emptied so a second Dispose, or the next load, does not unload the same banks again.
      _loadedSoundBanks.Clear();
    }
  }
}
