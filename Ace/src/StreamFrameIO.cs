/// <summary>
/// Reads and writes length-prefixed frames on a stream. Each frame has an 8-byte header: the marker
/// bytes 0xAC 0xE2, the sender id as four big-endian bytes, and the payload size as two big-endian
/// bytes, which caps payloads at 65535 bytes. For example, sender 1 with a 3-byte payload writes AC
/// E2 00 00 00 01 00 03. ReadFrame rejects a wrong marker or sender id. ReadExactly loops over
/// partial reads and returns false at end of stream.
/// </summary>
static class StreamFrameIO
{
    public static byte[] ReadFrame(System.IO.Stream stream, int senderId)
    {
        var header = new byte[8];
        if (!ReadExactly(stream, header, 0, header.Length))
            throw new Ace.InternalErrorException(12986624);
        if (0xACE2 != ((header[0] << 8) | header[1]) || (senderId != (header[2] << 24) + (header[3] << 16) + (header[4] << 8) + header[5]))
            throw new Ace.InternalErrorException(12986625);
        var size = (header[6] << 8) | header[7];
        var returns = new byte[size];
        if (0 < size && !ReadExactly(stream, returns, 0, size))
            throw new Ace.InternalErrorException(12986626);
        return returns;
    }

    public static void WriteFrame(System.IO.Stream stream, int senderId, byte[] message)
    {
        var size = message.Length;
        if (0xFFFF < size) throw new Ace.InternalErrorException(12986627);
        var header = new byte[] { 0xAC, 0xE2, (byte)(senderId >> 24), (byte)(senderId >> 16), (byte)(senderId >> 8), (byte)senderId, (byte)(size >> 8), (byte)size };
        stream.Write(header, 0, header.Length);
        stream.Write(message, 0, message.Length);
    }

    public static bool ReadExactly(System.IO.Stream stream, byte[] bytes, int offset, int count)
    {
        while (0 < count)
        {
            var read = stream.Read(bytes, offset, count);
            if (0 == read) return false;
            offset += read;
            count -= read;
        }

        return true;
    }
}
