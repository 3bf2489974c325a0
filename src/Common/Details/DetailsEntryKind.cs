namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// What a row of a built details panel is; one per IDetailsDrawer call.
    /// </summary>
    public enum DetailsEntryKind
    {
        Text,
        TextWithBackground,
        SingleTextWithBackground,
        TextWithHeader,
        TextLeftRight,
        TextWithDivider,
        Entry,
        LabelWithImage,
        LabelsWithInputTypes,
        Space,
        ImageDivider,
        HeaderDivider,
        SpellHeader,
        FrameTopHex,
        FrameTopCircle,
        BottomFade,
        UpgradeLevel,
        Image,
        BeginHorizontal,
        EndHorizontal,
    }
}
