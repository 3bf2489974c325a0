/*
 * Loads the sound banks for every faction with a troop in the battle when initialized, and unloads
 * them when disposed. Faction indexes come from the battle's troops and are deduplicated. Each
 * remaining faction's battle sound banks are then collected, deduplicated again, recorded and
 * loaded synchronously. Unloading releases exactly the recorded banks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Sound;
using SongsOfConquest.Common;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
  public class BattleAudioPreloader : IInitializable, IDisposable
  {
    // Fields
    private IClientBattleFacade _clientBattleFacade;
    private IFactionLookup _factionLookup;
    private IWwiseSoundBankLoader _soundBankLoader;
    /// <summary>
    /// Banks this instance has loaded and not yet unloaded; the unload loop uses only this list.
    /// </summary>
    private List<SoundBankType> _loadedSoundBanks = new List<SoundBankType>();

    // Lifecycle
    [Inject]
    public BattleAudioPreloader(IClientBattleFacade clientBattleFacade, IFactionLookup factionLookup, IWwiseSoundBankLoader soundBankLoader)
    {
      _clientBattleFacade = clientBattleFacade;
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
      // Releases banks from any earlier load first, so a repeated call leaves nothing loaded that
      // is untracked.
      UnloadAllFactionSoundBanks();

      // Faction indexes are made distinct so each faction is looked up once however many troops it
      // has; five troops from two factions give two lookups.
      var factions = _clientBattleFacade.Troops.All.Select(x => x.Reference.FactionIndex).Distinct();
      var soundBanks = new List<SoundBankType>();

      foreach (var faction in factions)
      {
        soundBanks.AddRange(_factionLookup.GetFactionVisualDefinition(faction).BattleSoundBanks);
      }

      // Two factions may still list the same bank, so the combined list is deduplicated before
      // loading.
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

      // Emptied so a repeated Dispose does not unload the banks twice.
      _loadedSoundBanks.Clear();
    }
  }
}
