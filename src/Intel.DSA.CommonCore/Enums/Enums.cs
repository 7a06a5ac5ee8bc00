/*
 * Enumerations shared by the settings, path checks, error reporting and web-socket handling.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum InstallMode
    {
        All
    }

    public enum PathSafetyEnum
    {
        IsFile,
        IsDirectory,
        IsSymbolicLink,
        DoesNotExist
    }

    /// <summary>
    /// Stored by name and read back through Enum.TryParse, so renaming a member makes existing
    /// stored values fall back to Weekly.
    /// </summary>
    public enum NotificationFrequencyEnum
    {
        Never,
        Immediate,
        Daily,
        Weekly
    }

    /// <summary>
    /// SystemDefault, then the languages in the order of UserLanguage
    /// </summary>
    public enum LanguageSetting
    {
        /// <summary>
        /// Localization casts these to UserLanguage by number, e.g. En (1) becomes UserLanguage 1,
        /// so inserting or moving a member changes which language users get.
        /// </summary>
        SystemDefault = 0,
        En,
        Fr,
        De,
        Es,
        Id,
        PtBr,
        Ja,
        Th,
        Vi,
        Ko,
        ZhCn,
        ZhTw
    }

    public enum SourceEnvironment
    {
        Production,
        Staging,
        Development
    }

    public enum SettingsErrorCode
    {
        /// <summary>
        /// Zero means success; every other member is a failure code.
        /// </summary>
        Success = 0,
        SettingNotFound,
        WrongValueTypeError,
        NoFlagSetError,
        SetFailedError,
        OpenFolderError,
        OpenFolderFailedError,
        SetIcipError,
        OpenIcipFailedError,
        ChangeDirectoryError
    }

    public enum WebSocketErrorCode
    {
        WebSocketClosedWithoutResult = 1
    }
}
