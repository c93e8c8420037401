using System;
using System.IO;

namespace Ace.Messages
{
    /// <summary>
    /// Reads a message driver file and hands it to the loader of its format.
    /// </summary>
    public static class MessageDriverLoader
    {
        private static readonly MessageDriverBase.IDriverLoader[] loaders = { new TableReader.Loader() };

        /// <summary>
        /// Loads the driver held in the stream; null when no loader knows its format.
        /// </summary>
        public static IMessageDriver LoadDriver(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            byte[] data;
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                data = buffer.ToArray();
            }
            foreach (MessageDriverBase.IDriverLoader loader in loaders)
            {
                if (loader.GetDriverIndex(data) != 0)
                {
                    return loader.CreateDriver(data);
                }
            }
            return null;
        }
    }
}

partial class TableReader
{
    /// <summary>
    /// The table driver file: "ACTB", ProtocolType (4 bytes BE), the format code (4 bytes BE, not 0),
    /// then the fields TableReader reads from byte 12 on.
    /// </summary>
    internal sealed class Loader : MessageDriverBase.IDriverLoader
    {
        public int GetDriverIndex(byte[] data)
        {
            if (data.Length < 32 || data[0] != 'A' || data[1] != 'C' || data[2] != 'T' || data[3] != 'B')
            {
                return 0;
            }
            return (data[8] << 24) + (data[9] << 16) + (data[10] << 8) + data[11];
        }

        public Ace.IMessageDriver CreateDriver(byte[] data)
        {
            return new TableReader(data, GetDriverIndex(data));
        }
    }
}
