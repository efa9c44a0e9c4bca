namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Contract of <see cref="WmiSmBios"/>.
    /// </summary>
    public interface IWmiSmBios
    {
        string GetSystemServiceTag();
    }
}
