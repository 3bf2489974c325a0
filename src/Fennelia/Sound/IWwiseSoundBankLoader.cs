namespace Fennelia.Sound
{
    /// <summary>Loads and unloads sound banks; a bank must be loaded for its events to play.</summary>
    public interface IWwiseSoundBankLoader
    {
        void LoadBankSync(SoundBankType bank);

        void UnloadBank(SoundBankType bank);
    }
}
