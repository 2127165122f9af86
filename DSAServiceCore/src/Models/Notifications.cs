namespace DSAServiceCore.Models
{
    /// <summary>
    /// Why a folder change reported to the web UI failed.
    /// </summary>
    public enum WebSocketErrorCode
    {
        InvalidDirectory,
        UserCanceled,
        InternalError,
        SaveError
    }

    /// <summary>
    /// Events the tray asks the service to pass on to the web UI.
    /// </summary>
    public enum EventNotificationTypes
    {
        ScanStarted,
        ScanCompleted,
        UpdatesAvailable,
        TrayStarted,
        TrayClosed
    }
}
