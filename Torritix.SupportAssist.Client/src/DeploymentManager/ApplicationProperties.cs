namespace Torritix.Services.SupportAssist.DeploymentManager
{
    /// <summary>
    /// Properties of the deployment manager.
    /// </summary>
    public static class ApplicationProperties
    {
        /// <summary>
        /// The user agent of the downloads, with {0} for the product edition.
        /// </summary>
        public const string UserAgentValue = "Torritix SupportAssist {0} Deployment Manager";
    }
}
