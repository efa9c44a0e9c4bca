using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Management;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Reads structures in the latest available SM-BIOS tables and extracts the system service tag
    /// </summary>
    public class WmiSmBios : IWmiSmBios
    {
        #region Constructors

        /// <summary>
        /// Reads the raw SMBIOS tables from WMI and parses their structures
        /// </summary>
        [ExcludeFromCodeCoverage]
        public WmiSmBios()
        {
            // Reads the raw SMBIOS tables from the local root\WMI namespace and splits them into
            // structures, stopping at the end-of-table structure.
            try
            {
                //Connect to WMI management scope with root/WMI namespace
                var scope = new ManagementScope($@"\\{HostName}\root\WMI");
                scope.Connect();

                var query = new ObjectQuery("SELECT * FROM MSSmBios_RawSMBiosTables");
                var searcher = new ManagementObjectSearcher(scope, query);
                var collection = searcher.Get();

                //Read the raw SMBIOS data reference
                foreach (var o in collection)
                {
                    // If more than one instance carries data, the last one wins. If none does, the
                    // buffer stays null and the MemoryStream constructor throws
                    // ArgumentNullException, which is rethrown as ArgumentException.
                    if (o["SMBiosData"] != null)
                        _rawSmBiosTableData = (byte[])o["SMBiosData"];
                }
                //Create a binary stream from the table data
                using (var ms = new MemoryStream(_rawSmBiosTableData))
                {
                    using (var reader = new BinaryReader(ms))
                    {
                        _structures = new List<SmBiosStructure>();
                        // A MemoryStream stays readable until it is disposed, so this loop only
                        // ends at the end-of-table structure or when ReadByte throws
                        // EndOfStreamException past the end of the data.
                        while (reader.BaseStream.CanRead)
                        {
                            SmBiosStructure structure = null;
                            // This byte is only a test that data remains. The structure
                            // constructor seeks back over it.
                            reader.ReadByte();

                            try
                            {
                                structure = new SmBiosStructure(reader);
                                _structures.Add(structure);

                                if (structure.Type == (byte)SupportedStructureTypes.EndOfTableStructure)
                                {
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A structure that fails to parse is logged and skipped, and the
                                // stream position is left wherever the failed read stopped.
                                _log.Error("Error in parsing: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                throw new ManagementException("Error getting table from WMI.", ex);
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException("Error parsing structures from table.", ex);
            }
        }
        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Retrieve the service tag from system
        /// </summary>
        /// <returns></returns>
        public string GetSystemServiceTag()
        {
            // Returns the second part of the baseboard serial after it is split on the delimiters.
            // For example, "/ABC1234/XYZ/" gives "ABC1234". This is null if the serial has fewer
            // than two parts.
            return GetSerialNumberParts()?.ElementAtOrDefault(1);
        }

        #endregion Public methods

        #region Public Nested Types

        /// <summary>
        /// Specifies a list of supported structure types
        /// </summary>
        public enum SupportedStructureTypes : byte
        {
            /// <summary>
            /// BIOS Information
            /// </summary>
            BiosInformationStructure = 0,

            /// <summary>
            /// System Information
            /// </summary>
            SystemInformationStructure = 1,

            /// <summary>
            /// Base Board Information
            /// </summary>
            BaseBoardInformationStructure = 2,

            /// <summary>
            /// Chassis Type
            /// </summary>
            ChassisTypeStructure = 3,

            /// <summary>
            /// Processor Information
            /// </summary>
            ProcessorInformationStructure = 4,

            /// <summary>
            /// OEM Specific - String
            /// </summary>
            OemStringStructure = 11,

            /// <summary>
            /// Memory Device
            /// </summary>
            MemoryDeviceStructure = 17,

            /// <summary>
            /// Memory Array Mapped Address
            /// </summary>
            MemoryArrayMappedAddress = 19,

            /// <summary>
            /// Battery Information
            /// </summary>
            BatteryInfoStructure = 22,

            /// <summary>
            /// Memory channel for non-volatile memory (NVM/Persistent Memory)
            /// </summary>
            MemoryChannel = 37,

            /// <summary>
            /// OEM specific - Return only the active revisions
            /// </summary>
            RevisionsAndIdsStructure = 208,

            /// <summary>
            /// Disabled - Inactive Structure
            /// </summary>
            InactiveStructure = 126,

            /// <summary>
            /// Marks the end of the list
            /// </summary>
            EndOfTableStructure = 127,

        }

        #endregion Public Nested  Types

        #region Private Method
        /// <summary>
        /// Retrieve all the structure from SM-Bios.
        /// </summary>
        /// <param name="type">Structure type to retrieve</param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        private List<SmBiosStructure> GetStructsByType(SupportedStructureTypes type)
        {
            var returnStructures = new List<SmBiosStructure>();

            foreach (var structure in _structures)
            {
                // Values in SupportedStructureTypes are SMBIOS type numbers, compared against the
                // raw type byte.
                if (structure.Type == (byte)type)
                    returnStructures.Add(structure);
            }

            if (returnStructures.Count == 0)
            {
                // The caller relies on this throw, so the FirstOrDefault that follows never sees
                // an empty list.
                throw new Exception($"No tables found for type: {type}");
            }

            return returnStructures;
        }

        /// <summary>
        /// Get a string value from a structure by offset
        /// </summary>
        /// <param name="structure">SMBIOS structure from where the value is to be retrieved</param>
        /// <param name="offset">Offset from the start of the structure header (excluding)</param>
        /// <param name="length">Number of bytes expected to read</param>
        /// <returns>String value</returns>
        [ExcludeFromCodeCoverage]
        private static string GetValueByOffset(SmBiosStructure structure, byte offset, uint length)
        {
            string returnValue;

            if (length == 1)
            {
                // Only string-type fields are supported. The header byte at this offset is a
                // 1-based string number.
                var strIndex = structure.Header[offset];
                returnValue = structure.GetStringByIndex(strIndex);
            }
            else
            {
                throw new Exception("Length not of byte, fetching string failed");
            }
            return returnValue;
        }

        /// <summary>
        /// Fetch serial number parts from base board structure
        /// </summary>
        private List<string> GetSerialNumberParts()
        {
            // Get base board structure
            var baseBoardStructure = GetStructsByType(SupportedStructureTypes.BaseBoardInformationStructure).FirstOrDefault();

            //Retrieve serial number
            var serialNumber = GetValueByOffset(baseBoardStructure, 0x7, 0x1);

            //If serial number is null or empty
            return string.IsNullOrEmpty(serialNumber) || serialNumber.Length <= 2 ? new List<string>() : serialNumber.Split(_serialNumberDelimiters).ToList();
        }
        #endregion Private methods

        #region Private Variables
        private readonly ILogger _log = LogManager.GetLogger(typeof(WmiSmBios));

        private readonly List<SmBiosStructure> _structures;

        private readonly byte[] _rawSmBiosTableData ;

        private const string HostName = @"127.0.0.1";

        /// <summary>
        /// Any of these characters splits the serial into parts.
        /// </summary>
        private readonly char[] _serialNumberDelimiters = { '/', '.', '!', '$', '@' };

        #endregion Private Variables
    }
}
