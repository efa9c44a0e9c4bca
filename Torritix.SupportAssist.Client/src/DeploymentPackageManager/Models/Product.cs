namespace Torritix.SupportAssist.Client.DeploymentPackageManager.Models
{
    /// <summary>
    /// A product of the deployment catalog.
    /// </summary>
    public class Product
    {
        public string ID { get; set; }

        public string VersionString { get; set; }

        public string DownloadURL { get; set; }

        public string DownloadFileName { get; set; }
    }
}
