namespace Fennelia.Sound
{
    /// <summary>A bank of sounds loaded together, for example one faction's battle sounds.</summary>
    public enum SoundBankType
    {
    }
}
