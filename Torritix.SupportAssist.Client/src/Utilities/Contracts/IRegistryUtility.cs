namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    using Microsoft.Win32;

    /// <summary>
    /// Contract of <see cref="RegistryUtility"/>.
    /// </summary>
    public interface IRegistryUtility
    {
        RegistryKey GetBaseRegistryValue();
    }
}
