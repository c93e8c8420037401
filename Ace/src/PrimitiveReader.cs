/*
 * Reads little-endian primitives, length-prefixed strings and characters from a
 * BufferedByteSource. Text is decoded with a UTF-8 decoder that keeps its state between calls.
 * Fixed-size values are first gathered into a small scratch buffer by FillBuffer, which loops
 * until the full count arrives and throws at end of data. Variable-length reads use separate
 * 128-byte and character buffers created on first use. After Close or Dispose the source is null,
 * and every method guarded by EnsureOpen throws.
 */
using System;
using System.IO;
using System.Runtime;
using System.Text;

internal sealed class PrimitiveReader : IDisposable
{
	private BufferedByteSource source;
	/// <summary>
	/// Scratch space for fixed-size values, shared by every FillBuffer caller, so each value must
	/// be decoded before the next fill.
	/// </summary>
	private byte[] buffer;
	/// <summary>
	/// A stateful decoder: bytes of a multi-byte character split across reads are held until the
	/// rest arrive.
	/// </summary>
	private Decoder decoder;
	private byte[] byteBuffer;
	private char[] singleChar;
	private char[] charBuffer;
	/// <summary>
	/// The most characters 128 bytes can decode to, which sizes charBuffer so one string chunk
	/// always fits.
	/// </summary>
	private int maxCharsSize;
	private bool twoBytesPerChar;
	/// <summary>
	/// Set from a null check on a source already known to be non-null, so it is true for every
	/// constructed reader and ReadCore and ReadInt32 take their direct-access branches.
	/// </summary>
	private bool directAccess;
	public PrimitiveReader(BufferedByteSource source) : this(source, new UTF8Encoding())
	{
	}
	private PrimitiveReader(BufferedByteSource source, Encoding encoding)
	{
		if (source == null)
		{
			throw new ArgumentNullException();
		}
		if (encoding == null)
		{
			throw new ArgumentNullException();
		}
		if (!source.CanRead())
		{
			throw new ArgumentException();
		}
		this.source = source;
		this.decoder = encoding.GetDecoder();
		this.maxCharsSize = encoding.GetMaxCharCount(128);
		int maxByteCount = encoding.GetMaxByteCount(1);
		// Raised to 16 because ReadDecimal fills 16 bytes into this buffer.
		if (maxByteCount < 16)
		{
			maxByteCount = 16;
		}
		this.buffer = new byte[maxByteCount];
		this.charBuffer = null;
		this.byteBuffer = null;
		this.twoBytesPerChar = (encoding is UnicodeEncoding);
		this.directAccess = (this.source != null);
	}
	public BufferedByteSource Source()
	{
		return this.source;
	}
	public void Close()
	{
		this.Dispose(true);
	}
	/// <summary>
	/// The field is cleared before the source is closed, so the reader counts as closed even if
	/// Close throws.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (disposing)
		{
			BufferedByteSource current = this.source;
			this.source = null;
			if (current != null)
			{
				current.Close();
			}
		}
		this.source = null;
		this.buffer = null;
		this.decoder = null;
		this.byteBuffer = null;
		this.singleChar = null;
		this.charBuffer = null;
	}
	void IDisposable.Dispose()
	{
		this.Dispose(true);
	}
	/// <summary>
	/// Without seeking the position cannot be restored, so -1 is returned even when data remains.
	/// Otherwise the position is put back after decoding.
	/// </summary>
	public int PeekChar()
	{
		this.EnsureOpen();
		if (!this.source.CanSeek())
		{
			return -1;
		}
		long position = this.source.GetPosition();
		int result = this.ReadCharCode();
		this.source.Seek(position);
		return result;
	}
	public int ReadCharCode()
	{
		this.EnsureOpen();
		return this.ReadOneChar();
	}
	public bool ReadBoolean()
	{
		// Any nonzero byte reads as true.
		this.FillBuffer(1);
		return this.buffer[0] != 0;
	}
	public byte ReadByte()
	{
		// At end of data this throws rather than returning -1.
		this.EnsureOpen();
		int value = this.source.ReadByte();
		if (value == -1)
		{
			throw new Exception();
		}
		return (byte)value;
	}
	public sbyte ReadSByte()
	{
		this.FillBuffer(1);
		return (sbyte)this.buffer[0];
	}
	public char ReadChar()
	{
		int value = this.ReadCharCode();
		if (value == -1)
		{
			throw new Exception();
		}
		return (char)value;
	}
	public short ReadInt16()
	{
		this.FillBuffer(2);
		// Little-endian order: the bytes 0x34, 0x12 give 0x1234.
		return (short)(this.buffer[0] | this.buffer[1] << 8);
	}
	public ushort ReadUInt16()
	{
		this.FillBuffer(2);
		return (ushort)(this.buffer[0] | this.buffer[1] << 8);
	}
	public uint ReadUInt32()
	{
		this.FillBuffer(4);
		return (uint)this.buffer[0] | (uint)this.buffer[1] << 8 | (uint)this.buffer[2] << 16 | (uint)this.buffer[3] << 24;
	}
	public long ReadInt64()
	{
		this.FillBuffer(8);
		uint low = (uint)this.buffer[0] | (uint)this.buffer[1] << 8 | (uint)this.buffer[2] << 16 | (uint)this.buffer[3] << 24;
		uint high = (uint)this.buffer[4] | (uint)this.buffer[5] << 8 | (uint)this.buffer[6] << 16 | (uint)this.buffer[7] << 24;
		// Joins two little-endian 32-bit halves. For example, the bytes 01 00 00 00 00 00 00 80
		// give a high half of 0x80000000 and a low half of 1, which is a negative long.
		return (long)((ulong)high << 32 | (ulong)low);
	}
	public ulong ReadUInt64()
	{
		this.FillBuffer(8);
		uint low = (uint)this.buffer[0] | (uint)this.buffer[1] << 8 | (uint)this.buffer[2] << 16 | (uint)this.buffer[3] << 24;
		uint high = (uint)this.buffer[4] | (uint)this.buffer[5] << 8 | (uint)this.buffer[6] << 16 | (uint)this.buffer[7] << 24;
		return (ulong)high << 32 | (ulong)low;
	}
	/// <summary>
	/// Exposes the first size bytes of the scratch buffer as a read-only MemoryStream so that
	/// BinaryReader does the float and double decoding. The stream shares the scratch array, so the
	/// value must be read before the next fill.
	/// </summary>
	private BinaryReader CreateReader(int size)
	{
		this.FillBuffer(size);
		return new BinaryReader(new MemoryStream(this.buffer, 0, size, false));
	}
	public float ReadSingle()
	{
		BinaryReader binaryReader = this.CreateReader(4);
		float result = binaryReader.ReadSingle();
		binaryReader.Close();
		return result;
	}
	public double ReadDouble()
	{
		BinaryReader binaryReader = this.CreateReader(8);
		double result = binaryReader.ReadDouble();
		binaryReader.Close();
		return result;
	}
	private static decimal ToDecimal(int low, int mid, int high, int flags)
	{
		// This is the decimal.GetBits layout: the sign is in bit 31 of flags and the scale in bits
		// 16 to 23.
		bool negative = (flags & -2147483648) != 0;
		byte scale = (byte)(flags >> 16);
		return new decimal(low, mid, high, negative, scale);
	}
	internal static decimal DecimalFromBytes(byte[] bytes)
	{
		// Four little-endian 32-bit words in the order low, mid, high, flags, making 16 bytes in
		// all.
		int low = bytes[0] | bytes[1] << 8 | bytes[2] << 16 | bytes[3] << 24;
		int mid = bytes[4] | bytes[5] << 8 | bytes[6] << 16 | bytes[7] << 24;
		int high = bytes[8] | bytes[9] << 8 | bytes[10] << 16 | bytes[11] << 24;
		int flags = bytes[12] | bytes[13] << 8 | bytes[14] << 16 | bytes[15] << 24;
		return PrimitiveReader.ToDecimal(low, mid, high, flags);
	}
	public decimal ReadDecimal()
	{
		this.FillBuffer(16);
		return PrimitiveReader.DecimalFromBytes(this.buffer);
	}
	public string ReadString()
	{
		int position = 0;
		this.EnsureOpen();
		// The prefix counts bytes, not characters.
		int length = this.Read7BitEncodedInt();
		if (length < 0)
		{
			throw new IOException();
		}
		if (length == 0)
		{
			return string.Empty;
		}
		if (this.byteBuffer == null)
		{
			this.byteBuffer = new byte[128];
		}
		if (this.charBuffer == null)
		{
			this.charBuffer = new char[this.maxCharsSize];
		}
		StringBuilder stringBuilder = null;
		do
		{
			// Reads at most 128 bytes at a time, so a length of 300 takes chunks of 128, 128 and
			// 44.
			int chunkSize = (length - position > 128) ? 128 : (length - position);
			int bytesRead = this.source.Read(this.byteBuffer, 0, chunkSize);
			// A zero read means the data ended before the announced length.
			if (bytesRead == 0)
			{
				throw new Exception();
			}
			// Because the decoder keeps partial characters, a multi-byte character cut at a chunk
			// boundary is completed in the next chunk.
			int count = this.decoder.GetChars(this.byteBuffer, 0, bytesRead, this.charBuffer, 0);
			// Fast path: when the whole string arrived in one chunk, no StringBuilder is needed.
			if (position == 0 && bytesRead == length)
			{
				return new string(this.charBuffer, 0, count);
			}
			if (stringBuilder == null)
			{
				stringBuilder = new StringBuilder(length);
			}
			stringBuilder.Append(this.charBuffer, 0, count);
			position += bytesRead;
		}
		while (position < length);
		return stringBuilder.ToString();
	}
	public int Read(char[] chars, int index, int count)
	{
		if (chars == null)
		{
			throw new ArgumentNullException(StringTable.Get(-2024298365), StringTable.Get(-2024298338));
		}
		if (index < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (chars.Length - index < count)
		{
			throw new ArgumentException();
		}
		this.EnsureOpen();
		return this.ReadCore(chars, index, count);
	}
	/// <summary>
	/// Each pass asks for as many bytes as characters are still needed, doubled for two-byte
	/// encodings and capped at 128. A zero byte count ends the loop early and returns how many
	/// characters were filled.
	/// </summary>
	private int ReadCore(char[] chars, int index, int count)
	{
		int charsRead = 0;
		int byteCount = 0;
		int remaining = count;
		if (this.byteBuffer == null)
		{
			this.byteBuffer = new byte[128];
		}
		while (remaining > 0)
		{
			byteCount = remaining;
			if (this.twoBytesPerChar)
			{
				byteCount <<= 1;
			}
			if (byteCount > 128)
			{
				byteCount = 128;
			}
			if (this.directAccess)
			{
				BufferedByteSource current = this.source;
				// The offset must be taken before Advance, because decoding starts where the
				// source stood. The count Advance returns is then used as the number of bytes to
				// decode.
				int offset = current.GetOffset();
				byteCount = current.Advance(byteCount);
				if (byteCount == 0)
				{
					return count - remaining;
				}
				charsRead = this.decoder.GetChars(current.GetBuffer(), offset, byteCount, chars, index);
			}
			else
			{
				byteCount = this.source.Read(this.byteBuffer, 0, byteCount);
				if (byteCount == 0)
				{
					return count - remaining;
				}
				charsRead = this.decoder.GetChars(this.byteBuffer, 0, byteCount, chars, index);
			}
			// Multi-byte characters decode to fewer characters than bytes, so the loop repeats
			// until nothing remains.
			remaining -= charsRead;
			index += charsRead;
		}
		return count;
	}
	/// <summary>
	/// Feeds the decoder one byte at a time, or two for two-byte encodings, until it yields a
	/// character, so a three-byte UTF-8 sequence takes three passes. Returns -1 at end of data. On
	/// a decode failure it seeks back to the start position before rethrowing.
	/// </summary>
	private int ReadOneChar()
	{
		int charsRead = 0;
		int byteCount = 0;
		long position = 0L;
		if (this.source.CanSeek())
		{
			position = this.source.GetPosition();
		}
		if (this.byteBuffer == null)
		{
			this.byteBuffer = new byte[128];
		}
		if (this.singleChar == null)
		{
			this.singleChar = new char[1];
		}
		while (charsRead == 0)
		{
			byteCount = (this.twoBytesPerChar ? 2 : 1);
			int value = this.source.ReadByte();
			this.byteBuffer[0] = (byte)value;
			if (value == -1)
			{
				byteCount = 0;
			}
			if (byteCount == 2)
			{
				value = this.source.ReadByte();
				this.byteBuffer[1] = (byte)value;
				if (value == -1)
				{
					byteCount = 1;
				}
			}
			if (byteCount == 0)
			{
				return -1;
			}
			try
			{
				charsRead = this.decoder.GetChars(this.byteBuffer, 0, byteCount, this.singleChar, 0);
			}
			catch
			{
				if (this.source.CanSeek())
				{
					// The seek is relative: it moves back by the distance from the current
					// position to the saved start.
					this.source.Seek(position - this.source.GetPosition(), SeekOrigin.Current);
				}
				throw;
			}
		}
		if (charsRead == 0)
		{
			return -1;
		}
		return this.singleChar[0];
	}
	public char[] ReadChars(int count)
	{
		this.EnsureOpen();
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		char[] array = new char[count];
		int read = this.ReadCore(array, 0, count);
		if (read != count)
		{
			char[] trimmed = new char[read];
			// BlockCopy counts bytes, so two bytes are copied per character.
			Buffer.BlockCopy(array, 0, trimmed, 0, 2 * read);
			array = trimmed;
		}
		return array;
	}
	public int Read(byte[] bytes, int index, int count)
	{
		if (bytes == null)
		{
			throw new ArgumentNullException();
		}
		if (index < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		if (bytes.Length - index < count)
		{
			throw new ArgumentException();
		}
		this.EnsureOpen();
		return this.source.Read(bytes, index, count);
	}
	private void EnsureOpen()
	{
		if (this.source == null)
		{
			throw new Exception();
		}
	}
	public byte[] ReadBytes(int count)
	{
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException();
		}
		this.EnsureOpen();
		byte[] array = new byte[count];
		int total = 0;
		do
		{
			// Loops until count bytes have arrived or the data ends. At the end of data the array
			// is trimmed to the bytes actually read.
			int read = this.source.Read(array, total, count);
			if (read == 0)
			{
				break;
			}
			total += read;
			count -= read;
		}
		while (count > 0);
		if (total != array.Length)
		{
			byte[] trimmed = new byte[total];
			Buffer.BlockCopy(array, 0, trimmed, 0, total);
			array = trimmed;
		}
		return array;
	}
	private void FillBuffer(int size)
	{
		this.EnsureOpen();
		int offset = 0;
		int read = 0;
		// A single byte goes through ReadByte, with no Read loop.
		if (size == 1)
		{
			read = this.source.ReadByte();
			if (read == -1)
			{
				throw new Exception();
			}
			this.buffer[0] = (byte)read;
			return;
		}
		do
		{
			read = this.source.Read(this.buffer, offset, size - offset);
			if (read == 0)
			{
				throw new Exception();
			}
			offset += read;
		}
		while (offset < size);
	}
	/// <summary>
	/// Each byte adds 7 low bits, least significant group first, and a set high bit means another
	/// byte follows. For example, 0xAC 0x02 gives 44 + (2 &lt;&lt; 7) = 300. A sixth byte would
	/// need a shift of 35, so it throws FormatException.
	/// </summary>
	internal int Read7BitEncodedInt()
	{
		int result = 0;
		int shift = 0;
		byte b;
		do
		{
			if (shift == 35)
			{
				throw new FormatException();
			}
			b = this.ReadByte();
			result |= (b & 127) << shift;
			shift += 7;
		}
		while ((b & 128) != 0);
		return result;
	}
	public int ReadInt32()
	{
		if (this.directAccess)
		{
			// With direct access, the source itself decodes the value.
			return this.source.ReadInt32();
		}
		this.FillBuffer(4);
		return this.buffer[3] << 24 | this.buffer[2] | this.buffer[0] << 16 | this.buffer[1] << 8;
	}
}
