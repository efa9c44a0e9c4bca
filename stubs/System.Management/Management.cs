// Stand-in for WMI (System.Management), which Mono lacks: only the members that WmiSmBios calls. It answers
// the local root\WMI query "SELECT * FROM MSSmBios_RawSMBiosTables" with one object whose SMBiosData is the
// raw SMBIOS table read from the file named by env SMBIOS_TABLE_PATH, else /sys/firmware/dmi/tables/DMI.
// Another host, namespace or class throws ManagementException.
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;

    public class ManagementException : SystemException
    {
        public ManagementException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    public class ManagementScope
    {
        private readonly string _path;

        public ManagementScope(string path)
        {
            _path = path;
        }

        internal bool IsConnected { get; private set; }

        public void Connect()
        {
            var match = Regex.Match(_path, @"^\\\\([^\\]+)\\(.+)$");
            var host = match.Groups[1].Value;
            if (!match.Success || !(host == "." || host == "127.0.0.1" || host.Equals("localhost", StringComparison.OrdinalIgnoreCase)))
            {
                throw new ManagementException($"Only the local host is served: {_path}");
            }

            if (!match.Groups[2].Value.Equals(@"root\WMI", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException($"Invalid namespace: {match.Groups[2].Value}");
            }

            IsConnected = true;
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName] => _properties.TryGetValue(propertyName, out var value)
            ? value
            : throw new ManagementException($"Not found: {propertyName}");
    }

    /// <summary>
    /// Unlike System.Management, whose ManagementObjectCollection is a non-generic, disposable
    /// ICollection, this stub is only a generic enumerable, with no Count and no Dispose.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope _scope;
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _scope = scope;
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!_scope.IsConnected)
            {
                _scope.Connect();
            }

            var match = Regex.Match(_query.QueryString, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success || !match.Groups[1].Value.Equals("MSSmBios_RawSMBiosTables", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException($"Invalid query: {_query.QueryString}");
            }

            var tablePath = Environment.GetEnvironmentVariable("SMBIOS_TABLE_PATH");
            byte[] table;
            try
            {
                table = File.ReadAllBytes(string.IsNullOrEmpty(tablePath) ? "/sys/firmware/dmi/tables/DMI" : tablePath);
            }
            catch (Exception ex)
            {
                throw new ManagementException("The SMBIOS table could not be read", ex);
            }

            // The one object holds only SMBiosData, so reading another MSSmBios_RawSMBiosTables
            // property such as Size or SmbiosMajorVersion throws here, while WMI on Windows
            // returns those values.
            return new ManagementObjectCollection(new List<ManagementBaseObject>
            {
                new ManagementBaseObject(new Dictionary<string, object> { ["SMBiosData"] = table })
            });
        }
    }
}
