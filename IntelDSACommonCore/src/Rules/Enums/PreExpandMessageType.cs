namespace Intel.DSA.CommonCore.Rules.Enums
{
    /// <summary>
    /// The message an update shows before it is expanded; None shows nothing.
    /// </summary>
    public enum PreExpandMessageType
    {
        None = 0,
        SolutionMessage,
        SolutionMessageOptIn
    }
}
