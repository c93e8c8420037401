/*
 * Builds, checks and splits the byte frames exchanged with the server. A frame ends with the low
 * 16 bits of ComputeChecksum over everything before it, stored high byte first; AppendCrc and
 * _PackMessage add this checksum and StripChecksum verifies and removes it. SplitMessages breaks a
 * batched reply into single messages, giving each a one-byte header before deserializing it.
 * DecodeResponse unwraps a reply or turns an error frame into an exception. The fixed frames and
 * prefixes are built once in static fields.
 */
using System;
using System.Collections.Generic;
using Ace;

static partial class FrameCodec
{
    /// <summary>
    /// Fixed control frames, each built once with its checksum appended; for example, the 5-byte
    /// connect body becomes a 7-byte frame.
    /// </summary>
    internal static readonly byte[] ConnectFrame = AppendCrc(new byte[] { 0xC0, 6, (byte)'h', 0, 0 });
    internal static readonly byte[] EnableFrame = AppendCrc(new byte[] { 0xA0, 0, 1, 1 });
    internal static readonly byte[] DisableFrame = AppendCrc(new byte[] { 0xA0, 0, 1, 0 });

    internal static readonly byte[] RequestPrefix = new byte[] { 0xC0, 0xEE, 0xE0, 0xEE, 0xEE };
    internal static readonly byte[] ResponsePrefix = new byte[] { 0xE0, 1, 1, 0, 0 };
    internal static readonly byte[] ShortPrefix = new byte[] { 0xA0, 0xEE, 0xEE };

    /// <summary>
    /// Returns a new array two bytes longer than the input and leaves the caller's array unchanged.
    /// </summary>
    internal static byte[] AppendCrc(byte[] value)
    {
        var returns = new byte[value.Length + 2];
        System.Buffer.BlockCopy(value, 0, returns, 0, value.Length);
        var checksum = ComputeChecksum(returns, 0, returns.Length - 2);
        returns[returns.Length - 2] = (byte)((checksum >> 8) & 0xFF);
        returns[returns.Length - 1] = (byte)(checksum & 0xFF);
        return returns;
    }

    internal static byte[] BuildServiceFrame(FrameLimits limits, ChannelKind kind, int code, byte[] message)
    {
        // The code must lie between 1 and the limit for the channel kind, and each kind has its
        // own message type word. Any other kind throws.
        switch (kind)
        {
            case ChannelKind.RAS:
                if (code < 1 || limits.MaxRasCodes < code)
                    throw new ArgumentOutOfRangeException(StringTable.Get(-696837684), code, ErrorMessages.ResourceText23());
                return _PackMessage(0xE003, code, message);
            case ChannelKind.DGP:
                if (code < 1 || limits.MaxDgpCodes < code)
                    throw new ArgumentOutOfRangeException(StringTable.Get(-696837673), code, ErrorMessages.ResourceText23());
                return _PackMessage(0xE004, code, message);
            default:
                throw new ArgumentOutOfRangeException(StringTable.Get(-696837670), kind, ErrorMessages.ResourceText22());
        }
    }

    internal static byte[] StripChecksum(byte[] message)
    {
        var length = message.Length;
        // A frame shorter than 3 bytes or with a mismatched checksum gives null instead of an
        // exception.
        if (length < 3) return null;
        length -= 2;
        var result = ComputeChecksum(message, 0, length);
        var packed = (message[length] * 256) + message[length + 1];
        if (result != packed) return null;
        // When the low bit of the first byte is set, the byte just before the checksum gives a
        // count of trailing bytes to drop; null is returned if that count reaches or exceeds the length.
        if (0 != (0x1 & message[0]))
        {
            length -= message[length - 1];
            if (length <= 0) return null;
        }
        var returns = new byte[length];
        // The copy has the low four bits of the header byte cleared, so a flagged 0xC1 comes back
        // as 0xC0.
        returns[0] = (byte)(message[0] & 0xF0);
        System.Buffer.BlockCopy(message, 1, returns, 1, length - 1);
        return returns;
    }

    internal static byte[] EncodeFrame(int code, IMessage message)
    {
        var context = new FrameMatchContext();
        context.code = code;
        var returns = MessageCodec.Serialize(message, new Predicate<int>(context.Matches));
        // The serialized frame must start with 0xC0 or 0xE0; any other first byte throws
        // ArgumentException.
        if (0xC0 != returns[0] && 0xE0 != returns[0])
            throw new ArgumentException(ErrorMessages.ResourceText12());
        return returns;
    }

    internal static IMessage DecodeMessage(IMessageFactory factory, byte[] bytes, bool checkFault)
    {
        var message = MessageCodec.Deserialize(factory, bytes);
        if (null == message)
            return message;
        if (null == message.Info)
            return message;
        // With checkFault set, a message whose info id equals a fixed string-table id becomes an
        // AtsFaultException, built from one property read once as an int and once as a string.
        if (checkFault && StringComparer.Ordinal.Equals(StringTable.Get(-696837715), message.Info.Id))
        {
            var code = (int)message.GetProperty(StringTable.Get(-696837711), 0, typeof(int));
            var text = (string)message.GetProperty(StringTable.Get(-696837711), 0, typeof(string));
            throw new Ace.Ats.AtsFaultException(code, text);
        }
        return message;
    }

    internal static bool IsSpecialCode(int code)
    {
        return 1096045365 == code || 1096045366 == code;
    }

    internal static bool StartsWith(byte[] bytes, byte[] prefix, int length)
    {
        if (bytes.Length < length)
            return false;
        for (var i = 0; i < length; i++)
            if (bytes[i] != prefix[i])
                return false;
        return true;
    }

    internal static void SplitMessages(IMessageFactory factory, byte[] bytes, ICollection<IMessage> messages)
    {
        // Inputs shorter than 3 bytes, or without a known prefix, are deserialized as a single
        // message.
        if (bytes.Length < 3)
        {
            messages.Add(MessageCodec.Deserialize(factory, bytes));
            return;
        }

        byte header;
        int index;
        // The prefix sets both the header byte given to each split message and the offset where
        // the length-prefixed entries begin.
        if (StartsWith(bytes, RequestPrefix, RequestPrefix.Length))
        {
            header = 0xC0;
            index = 5;
        }
        else if (StartsWith(bytes, ResponsePrefix, ResponsePrefix.Length))
        {
            header = 0xA0;
            index = 5;
        }
        else if (StartsWith(bytes, ShortPrefix, ShortPrefix.Length))
        {
            header = 0xA0;
            index = 3;
        }
        else
        {
            messages.Add(MessageCodec.Deserialize(factory, bytes));
            return;
        }

        // Each entry is a length followed by that many bytes. The length is a run of 0xFF bytes
        // adding 255 each, then one final byte: FF 05 gives 260, and 07 gives 7.
        while (index < bytes.Length)
        {
            var size = 0;
            while (0xFF == bytes[index])
            {
                index++;
                size += 0xFF;
                // A truncated length or body ends the loop without error, and messages already
                // added are kept.
                if (index >= bytes.Length)
                    return;
            }
            size += bytes[index++];

            byte[] message;
            // A zero length marks a 4-byte error body, which is rebuilt with header 0xF0 so that
            // DecodeResponse treats it as an error frame.
            if (0 == size)
            {
                size = 4;
                message = new byte[size + 1];
                message[0] = 0xF0;
            }
            else
            {
                message = new byte[size + 1];
                message[0] = header;
            }

            if (bytes.Length - index < size)
                return;
            System.Buffer.BlockCopy(bytes, index, message, 1, size);
            index += size;
            messages.Add(MessageCodec.Deserialize(factory, message));
        }
    }

    internal static byte[] DecodeResponse(int senderId, byte[] message)
    {
        // The first byte picks the case: 0xA0 is a normal reply, 0xF0 is an error reply that is
        // thrown, and anything else is an internal error.
        switch (message[0])
        {
            case 0xA0:
                return _UnpackMessage(senderId, message);
            case 0xF0:
                throw _UnpackErrorMessage(message);
            default:
                throw new Ace.InternalErrorException(135268608);
        }
    }

    private static int ComputeChecksum(byte[] message, int offset, int size)
    {
        return Crc32.ComputeCrcRange(0xA001, message, offset, size);
    }

    private static byte[] _PackMessage(int atsMessageType, int code, byte[] message)
    {
        // Layout: 0xC0, message type (2 bytes), 0xE0, 0x00, code (2 bytes), body, checksum (2
        // bytes). A 3-byte body with type 0xE003 and code 258 gives C0 E0 03 E0 00 01 02, then the
        // body, then the checksum: 12 bytes in all.
        var returns = new byte[message.Length + 7 + 2];
        returns[0] = 0xC0; returns[1] = (byte)((atsMessageType >> 8) & 0xFF); returns[2] = (byte)(atsMessageType & 0xFF);
        returns[3] = 0xE0; returns[4] = 0x00; returns[5] = (byte)((code >> 8) & 0xFF); returns[6] = (byte)(code & 0xFF);
        System.Buffer.BlockCopy(message, 0, returns, 7, message.Length);
        var checksum = ComputeChecksum(returns, 0, returns.Length - 2);
        returns[returns.Length - 2] = (byte)((checksum >> 8) & 0xFF);
        returns[returns.Length - 1] = (byte)(checksum & 0xFF);
        return returns;
    }

    private static byte[] _UnpackMessage(int senderId, byte[] message)
    {
        if (message.Length < 5)
            throw new Ace.InternalErrorException(135268609);
        // Bytes 1 and 2 must hold 0xE000 and bytes 3 and 4 the sender id; the first five bytes are
        // then dropped.
        if ((message[1] * 256) + message[2] != 0xE000)
            throw new Ace.InternalErrorException(135268610);
        if ((message[3] * 256) + message[4] != senderId)
            throw new Ace.InternalErrorException(135268611);
        var returns = new byte[message.Length - 5];
        System.Buffer.BlockCopy(message, 5, returns, 0, returns.Length);
        return returns;
    }

    private static System.Exception _UnpackErrorMessage(byte[] message)
    {
        if (message.Length < 5)
            return new Ace.InternalErrorException(135270400);
        // The error code is read as four big-endian bytes after the header. Codes 2, 3 and 21 get
        // their own messages, and any other code carries only the number.
        var code = ((message[1] << 24) + (message[2] << 16) + (message[3] << 8) + message[4]);
        switch (code)
        {
            case 2:
                return new Ace.Ats.AtsFaultException(ErrorMessages.ResourceText13(), code);
            case 3:
                return new Ace.Ats.AtsFaultException(ErrorMessages.ResourceText15(), code);
            case 21:
                return new Ace.Ats.AtsFaultException(ErrorMessages.ResourceText14(), code);
            default:
                return new Ace.Ats.AtsFaultException(code, null);
        }
    }

    private sealed partial class FrameMatchContext
    {
        public int code;
    }
}
