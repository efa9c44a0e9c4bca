using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// This class abstracts an SMBIOS structure
    /// </summary>
    public class SmBiosStructure
    {
        #region Constructors

        /// <summary>
        /// Constructs a structure from stream
        /// </summary>
        /// <param name="reader">BinaryReader object</param>
        public SmBiosStructure(BinaryReader reader)
        {
            // The caller has already read the first byte to test for data, so step back one byte
            // so the header starts at the type byte.
            reader.BaseStream.Seek(-1, SeekOrigin.Current);

            //Read the header
            var byteCount = reader.BaseStream.Read(_header, 0, 4);
            if (byteCount < 4) throw new Exception("SmBiosStructure: SMBIOS data is truncated");

            Type = _header[0];
            Length = _header[1];
            // The handle is bytes 2 and 3 of the header, read in the machine's byte order
            // (little-endian on Windows). For example, bytes 0x10 0x00 give handle 16.
            Handle = BitConverter.ToUInt16(_header, 2);

            //Read remaining part of the structure
            byteCount += reader.BaseStream.Read(_header, 4, Length - 4);

            if (byteCount != Length)
                throw new Exception("SmBiosStructure: SMBIOS data is truncated");

            // The string set comes right after the formatted part. The stream is not rewound here,
            // so it is left at the start of the next structure.
            _strings = StringsFromStream(reader, 0, out int stringsLength, false);
        }

        /// <summary>
        /// Default constructor for mocking the class
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected SmBiosStructure()
        {
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// SMBIOS Type for this structure
        /// </summary>
        public virtual byte Type { get; }

        /// <summary>
        /// Length of this structure
        /// </summary>
        public virtual byte Length { get; }

        /// <summary>
        /// Unique handle to identify this structure
        /// </summary>
        public virtual ushort Handle { get; }

        /// <summary>
        /// Header of this structure as a byte array
        /// </summary>
        public virtual byte[] Header => _header;

        #endregion Public Properties

        #region Private Variables

        /// <summary>
        /// 255 bytes holds any formatted part, because Length is a single byte.
        /// </summary>
        private readonly byte[] _header = new byte[255];

        private readonly List<string> _strings;

        #endregion Private Variables

        #region Private Methods

        /// <summary>
        /// Parse strings as a list of strings from a BinaryReader object
        /// </summary>
        /// <param name="reader">BinaryReader object to read from</param>
        /// <param name="lengthOffset">Offset where the strings portion starts from the current position</param>
        /// <param name="stringsLength">Out parameter which indicates total bytes read</param>
        /// <param name="rewindAtReturn">Whether the stream position is restored before returning</param>
        /// <returns>List of strings</returns>
        [ExcludeFromCodeCoverage]
        private static List<string> StringsFromStream(BinaryReader reader, int lengthOffset, out int stringsLength, bool rewindAtReturn = true)
        {
            var currentStreamPosition = reader.BaseStream.Position;
            var returnStrings = new List<string>();

            stringsLength = 0;

            if (lengthOffset < 0)
            {
                throw new ArgumentException("Invalid value for lengthOffset");
            }

            try
            {
                if (reader.BaseStream.CanSeek)
                {
                    reader.BaseStream.Seek(lengthOffset, SeekOrigin.Current);
                }
                else
                {
                    reader.ReadBytes(lengthOffset);
                }

                var sb = new StringBuilder();
                var wasZero = false;

                //Read each new string until double byte zero is encountered
                while (true)
                {
                    byte currentByte = reader.ReadByte();

                    if (currentByte == 0)
                    {
                        if (wasZero)
                        {
                            break;
                        }

                        wasZero = true;

                        if (sb.Length > 0)
                        {
                            returnStrings.Add(sb.ToString());
                        }
                        sb.Clear();
                    }
                    else
                    {
                        wasZero = false;

                        // Each byte maps to a single char, which is a Latin-1 style reading of the
                        // bytes.
                        sb.Append(Convert.ToChar(currentByte));
                    }
                }

                // Counts every byte read from the string set, both terminating zeros included. For
                // example, "AB\0\0" gives 4.
                stringsLength = (int)(reader.BaseStream.Position - (currentStreamPosition + lengthOffset));
            }
            catch (EndOfStreamException)
            {
            }
            finally
            {
                if (rewindAtReturn)
                    reader.BaseStream.Position = currentStreamPosition;
            }

            return returnStrings;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Get a string stored in this structure by index
        /// </summary>
        /// <param name="index">1 based index of the string</param>
        /// <returns>String indicated by the index</returns>
        public string GetStringByIndex(int index)
        {
            // SMBIOS string numbers start at 1. Index 0 or any index out of range gives null.
            return index > 0 && index <= _strings.Count ? _strings.ElementAtOrDefault(index - 1) : null;
        }

        #endregion Public Methods
    }
}
