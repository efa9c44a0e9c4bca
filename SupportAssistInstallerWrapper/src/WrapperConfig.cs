/*
 * Holds the executable name, its argument string, and option names that ExecuteInstaller checks
 * for "location".
 */
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.SupportAssistInstallerWrapper
{
    [System.Serializable]
    public class WrapperConfig
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
        public List<string> PredefinedArguments { get; set; } = new List<string>();
    }
}
