/*
 * Reads a single, non-spanning cabinet with a little-endian BinaryReader in this order: the
 * header, the folder entries and the file entries. It then decodes each folder's data blocks into
 * one byte array per folder, and cuts every file out of its folder's array by offset and size. Any
 * failure is logged and gives false.
 */
namespace Torritix.SupportAssist.Client.Utilities.CabLib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Text;
    using Torritix.SupportAssist.Client.Logger;

    /// <summary>
    /// Extracts the files of a cabinet whose folders are stored uncompressed or with MSZIP.
    /// </summary>
    public class CabExtractor
    {
        private const ushort ReservePresent = 0x0004;
        private const ushort PreviousCabinet = 0x0001;
        private const ushort NextCabinet = 0x0002;
        /// <summary>
        /// MSZIP matches reach back at most 32 KB, so no more history than this is replayed before
        /// a block.
        /// </summary>
        private const int MsZipWindow = 32 * 1024;

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CabExtractor));

        private readonly string _cabFilePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="CabExtractor"/> class.
        /// </summary>
        /// <param name="cabFilePath">Path of the cabinet</param>
        public CabExtractor(string cabFilePath)
        {
            _cabFilePath = cabFilePath;
        }

        /// <summary>
        /// Writes every file of the cabinet under the folder, with its stored path.
        /// </summary>
        /// <param name="destinationFolder">The folder to extract to</param>
        /// <returns>True if all files were extracted, false if the cabinet could not be read</returns>
        public bool ExtractCabFilesWithPath(string destinationFolder)
        {
            // Bad format, unsupported compression, I/O errors and out-of-range offsets all land in
            // the catch; files written before the failure stay on disk.
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(_cabFilePath)))
                {
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "MSCF")
                    {
                        throw new InvalidDataException("The file is not a cabinet");
                    }

                    // Skips reserved1, the cabinet size and reserved2; coffFiles is an absolute
                    // offset of the first file entry.
                    reader.ReadBytes(12);
                    var filesOffset = reader.ReadUInt32();
                    reader.ReadBytes(6);
                    var folderCount = reader.ReadUInt16();
                    var fileCount = reader.ReadUInt16();
                    var flags = reader.ReadUInt16();
                    reader.ReadBytes(4);

                    int folderReserve = 0, dataReserve = 0;
                    // With this flag the header gives its own reserve size and the reserve sizes
                    // after each folder entry and each data block; a data reserve of 8 is skipped
                    // in every block header.
                    if ((flags & ReservePresent) != 0)
                    {
                        var headerReserve = reader.ReadUInt16();
                        folderReserve = reader.ReadByte();
                        dataReserve = reader.ReadByte();
                        reader.ReadBytes(headerReserve);
                    }

                    // Spanned cabinets would carry previous and next cabinet names here and have
                    // files split across cabinets, which this reader does not join.
                    if ((flags & PreviousCabinet) != 0 || (flags & NextCabinet) != 0)
                    {
                        throw new InvalidDataException("Cabinet sets are not supported");
                    }

                    var folders = new List<(uint DataOffset, ushort DataCount, ushort Compression)>();
                    for (var i = 0; i < folderCount; i++)
                    {
                        folders.Add((reader.ReadUInt32(), reader.ReadUInt16(), reader.ReadUInt16()));
                        reader.ReadBytes(folderReserve);
                    }

                    // Seeks by coffFiles rather than relying on the position after the folder
                    // entries.
                    reader.BaseStream.Position = filesOffset;
                    var files = new List<(uint Size, uint Offset, ushort Folder, string Name)>();
                    for (var i = 0; i < fileCount; i++)
                    {
                        var size = reader.ReadUInt32();
                        var offset = reader.ReadUInt32();
                        var folder = reader.ReadUInt16();
                        reader.ReadBytes(4);
                        var attributes = reader.ReadUInt16();
                        // Attribute bit 0x80 marks a UTF-8 name; other names are decoded with
                        // Encoding.Default.
                        files.Add((size, offset, folder, ReadName(reader, (attributes & 0x80) != 0)));
                    }

                    // Every folder is decoded fully into memory before any file is written;
                    // ReadFolder seeks to each folder's own data.
                    var folderData = new List<byte[]>();
                    foreach (var folder in folders)
                    {
                        folderData.Add(ReadFolder(reader, folder.DataOffset, folder.DataCount, folder.Compression, dataReserve));
                    }

                    foreach (var file in files)
                    {
                        // Splitting on both separators and dropping empty parts stops a name such
                        // as "\sub\a.txt" from being rooted, which would make Path.Combine discard
                        // destinationFolder.
                        var path = Path.Combine(destinationFolder, Path.Combine(file.Name.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries)));
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (var output = File.Create(path))
                        {
                            // A folder index, offset or size outside the decoded data throws,
                            // which ends the whole extraction with false.
                            output.Write(folderData[file.Folder], (int)file.Offset, (int)file.Size);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to extract the cabinet {_cabFilePath}: {ex.Message}");
                return false;
            }
        }

        private static string ReadName(BinaryReader reader, bool isUtf8)
        {
            var bytes = new List<byte>();
            // Reads up to the NUL terminator; reaching the end of the stream first throws.
            for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte())
            {
                bytes.Add(b);
            }

            return (isUtf8 ? Encoding.UTF8 : Encoding.Default).GetString(bytes.ToArray());
        }

        /// <summary>
        /// Reads the data blocks of a folder and gives its uncompressed bytes.
        /// </summary>
        private static byte[] ReadFolder(BinaryReader reader, uint dataOffset, ushort dataCount, ushort compression, int dataReserve)
        {
            // Only the low four bits give the method: 0 is stored and 1 is MSZIP, while others
            // such as Quantum or LZX throw.
            var compressionType = compression & 0x000F;
            if (compressionType > 1)
            {
                throw new NotSupportedException($"Compression type {compressionType} is not supported");
            }

            reader.BaseStream.Position = dataOffset;
            var output = new MemoryStream();
            for (var i = 0; i < dataCount; i++)
            {
                reader.ReadUInt32();
                var compressedSize = reader.ReadUInt16();
                var uncompressedSize = reader.ReadUInt16();
                reader.ReadBytes(dataReserve);
                var block = reader.ReadBytes(compressedSize);

                if (compressionType == 0)
                {
                    output.Write(block, 0, block.Length);
                }
                else
                {
                    // Each MSZIP block starts with the two bytes "CK" ahead of its deflate data.
                    if (block.Length < 2 || block[0] != 'C' || block[1] != 'K')
                    {
                        throw new InvalidDataException("MSZIP block without its signature");
                    }

                    // output holds every byte decoded so far from this folder and serves as the
                    // history, so blocks must be decoded in order.
                    var decoded = InflateBlock(output, block, uncompressedSize);
                    output.Write(decoded, 0, decoded.Length);
                }
            }

            return output.ToArray();
        }

        /// <summary>
        /// Inflates one MSZIP block, whose matches may reach back into the previous 32 KB of the folder:
        /// these go first, as a stored deflate block, so that the stream sees them as its history.
        /// </summary>
        private static byte[] InflateBlock(MemoryStream history, byte[] block, int uncompressedSize)
        {
            var historyLength = (int)Math.Min(history.Length, MsZipWindow);
            var input = new MemoryStream();
            // Byte 0 is a non-final stored-block header (BFINAL 0, BTYPE 00) plus padding, so LEN
            // starts on a byte boundary.
            input.WriteByte(0);
            // LEN then its one's complement NLEN: 32768 writes 00 80 then FF 7F, and a folder's
            // first block writes an empty stored block.
            input.Write(BitConverter.GetBytes((ushort)historyLength), 0, 2);
            input.Write(BitConverter.GetBytes((ushort)~historyLength), 0, 2);
            // GetBuffer can be longer than Length, so the copy ends at Length: after 65536 decoded
            // bytes it takes bytes 32768 to 65535.
            input.Write(history.GetBuffer(), (int)history.Length - historyLength, historyLength);
            // Skips "CK"; the block's deflate data follows the stored block directly.
            input.Write(block, 2, block.Length - 2);
            input.Position = 0;

            var result = new byte[historyLength + uncompressedSize];
            using (var inflater = new DeflateStream(input, CompressionMode.Decompress))
            {
                var read = 0;
                int count;
                // Read may return fewer bytes than asked, so it loops until the buffer is full or
                // the stream ends.
                while (read < result.Length && (count = inflater.Read(result, read, result.Length - read)) > 0)
                {
                    read += count;
                }

                if (read != result.Length)
                {
                    throw new InvalidDataException("MSZIP block is truncated");
                }
            }

            var decoded = new byte[uncompressedSize];
            Array.Copy(result, historyLength, decoded, 0, uncompressedSize);
            return decoded;
        }
    }
}
