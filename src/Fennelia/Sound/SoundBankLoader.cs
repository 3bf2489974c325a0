using System.Collections.Generic;

namespace Fennelia.Sound
{
    /// <summary>Counts loads per bank; a bank stays loaded until it has been unloaded as often as loaded.</summary>
    public class SoundBankLoader : IWwiseSoundBankLoader
    {
        private readonly Dictionary<SoundBankType, int> _loadCounts = new Dictionary<SoundBankType, int>();

        public void LoadBankSync(SoundBankType bank)
        {
            _loadCounts.TryGetValue(bank, out var count);
            _loadCounts[bank] = count + 1;
        }

        public void UnloadBank(SoundBankType bank)
        {
            if (!_loadCounts.TryGetValue(bank, out var count))
            {
                return;
            }

            if (count <= 1)
            {
                _loadCounts.Remove(bank);
            }
            else
            {
                _loadCounts[bank] = count - 1;
            }
        }
    }
}
