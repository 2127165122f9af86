namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>
    /// How an update's installer runs.
    /// </summary>
    public enum InstallMode
    {
        SilentDriverInstall
    }

    /// <summary>
    /// The language the user chose; Unknown follows the system default.
    /// </summary>
    public enum LanguageSetting
    {
        Unknown,
        en_US,
        de_DE,
        es_ES,
        fr_FR,
        it_IT,
        ja_JP,
        ko_KR,
        pl_PL,
        pt_BR,
        ru_RU,
        tr_TR,
        zh_CN,
        zh_TW
    }

    /// <summary>
    /// The result of a directory or file safety check.
    /// </summary>
    public enum PathSafetyEnum
    {
        Success,
        FileSafe,
        DirectoryNotFound,
        DirectoryIsLink,
        FileIsLink,
        FileIsReadOnly,
        FileIsNotRegular
    }

    /// <summary>
    /// The program a telemetry record or user agent speaks for.
    /// </summary>
    public enum TelemetryProgramName
    {
        DSA
    }
}
