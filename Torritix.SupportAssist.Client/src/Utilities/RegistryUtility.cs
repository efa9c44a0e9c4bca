using Microsoft.Win32;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Registry access.
    /// </summary>
    public class RegistryUtility : IRegistryUtility
    {
        /// <summary>
        /// Gets the HKLM base key in the 64-bit view.
        /// </summary>
        /// <returns>The base key</returns>
        public RegistryKey GetBaseRegistryValue()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        }
    }
}
