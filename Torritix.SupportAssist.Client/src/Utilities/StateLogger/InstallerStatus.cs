/*
 * Holds a status code and message pair, both as strings.
 */
namespace Torritix.SupportAssist.Client.Utilities.StateLogger
{
    public class InstallerStatus
    {
        public string StatusCode { get; set; }
        public string StatusMessage { get; set; }
    }
}
