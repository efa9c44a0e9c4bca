namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Level of an installer status log entry.
    /// </summary>
    public enum SystemStateLogLevel
    {
        Info,
        Error
    }
}
