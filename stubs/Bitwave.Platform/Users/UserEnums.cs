// Stand-in for the platform layer's user enums: events, permissions, privileges and denial reasons.
namespace Bitwave.Platform
{
    public enum UserEventType
    {
        Change,
    }

    public enum UserPermission
    {
        ViewUserGeneratedContent,
        InviteToMultiplayerSession,
        InComms,
    }

    public enum UserPermissionDenyReason
    {
        PermissionGranted,
        UnknownFailure,
        TargetIsBlocked,
        TargetIsNotAverageDRMPlayer,
        TargetIsRequiredDRMPlayer,
    }

    public enum UserPrivilege
    {
        InGame_Multiplayer,
    }

    public enum PlatformFeature
    {
        Profanity,
        GenerationAssist,
    }
}
