namespace SongsOfConquest.Common.Types
{
    /// <summary>
    /// Named bacteria types that code refers to directly; each name carries the id of its
    /// bacteria definition in the data.
    /// </summary>
    public static class Bacteria
    {
        public const BacteriaTypes BecomeSpellcasterOn1ID_566 = BacteriaTypes.BecomeSpellcasterOn1;
        public const BacteriaTypes BecomeSpellcasterOn2ID_567 = BacteriaTypes.BecomeSpellcasterOn2;
        public const BacteriaTypes BecomeSpellcasterOn3PlusID_729 = BacteriaTypes.BecomeSpellcasterOn3Plus;
    }
}
