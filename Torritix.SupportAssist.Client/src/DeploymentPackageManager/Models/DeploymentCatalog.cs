namespace Torritix.SupportAssist.Client.DeploymentPackageManager.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// The content of DeploymentPackageManagerCatalog.xml.
    /// </summary>
    [XmlRoot("DeploymentCatalog")]
    public class DeploymentCatalog
    {
        /// <summary>
        /// The products that the catalog offers.
        /// </summary>
        public SoftwareAddOnList SoftwareAddOns { get; set; }

        /// <summary>
        /// The list of products of the catalog.
        /// </summary>
        public class SoftwareAddOnList
        {
            [XmlElement("Product")]
            public List<Product> Product { get; set; }
        }
    }
}
