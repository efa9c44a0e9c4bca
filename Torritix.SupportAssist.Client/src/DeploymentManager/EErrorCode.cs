namespace Torritix.Services.SupportAssist.DeploymentManager
{
    /// <summary>
    /// The exit statuses of the deployment manager.
    /// </summary>
    public enum EErrorCode
    {
        None = 0,
        UnKnownError = 1,
        DotNetRuntimeInstallFailed = 2,
        SupportAssistInstallFailed = 3
    }
}
