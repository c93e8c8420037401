/*
 * Wraps another stream and XORs every byte with a mask built from the seed, a fixed constant and
 * the byte's absolute position. Because XOR undoes itself, the same transform scrambles on write
 * and restores on read. Reads and writes must therefore happen at the same positions. Position,
 * length, seeking and capability flags all pass straight to the wrapped stream.
 */
using System;
using System.IO;
using System.Runtime;

internal sealed class XorStream : Stream
{
	private readonly int seed;
	private Stream baseStream;
	public Stream GetBaseStream()
	{
		return this.baseStream;
	}
	private void SetBaseStream(Stream stream)
	{
		this.baseStream = stream;
	}
	public override bool CanRead
	{
		get
		{
			return this.GetBaseStream().CanRead;
		}
	}
	public override bool CanSeek
	{
		get
		{
			return this.GetBaseStream().CanSeek;
		}
	}
	public override bool CanWrite
	{
		get
		{
			return this.GetBaseStream().CanWrite;
		}
	}
	public override void Flush()
	{
		this.GetBaseStream().Flush();
	}
	public override long Length
	{
		get
		{
			return this.GetBaseStream().Length;
		}
	}
	public override long Position
	{
		get
		{
			return this.GetBaseStream().Position;
		}
		set
		{
			this.GetBaseStream().Position = value;
		}
	}
	public XorStream(Stream stream, int seed)
	{
		this.SetBaseStream(stream);
		this.seed = seed;
	}
	private byte Transform(byte value, long position)
	{
		// Only the low 8 bits are kept, so the mask depends on the low byte of the position and
		// repeats every 256 positions.
		byte mask = (byte)((long)this.seed ^ -559030707L ^ position);
		return (byte)(value ^ mask);
	}
	public override void Write(byte[] buffer, int offset, int count)
	{
		// Works on a copy so the caller's buffer is never altered.
		byte[] array = new byte[count];
		Buffer.BlockCopy(buffer, offset, array, 0, count);
		long position = this.Position;
		for (int i = 0; i < count; i++)
		{
			array[i] = this.Transform(array[i], position + (long)i);
		}
		this.GetBaseStream().Write(array, 0, count);
	}
	public override int Read(byte[] buffer, int offset, int count)
	{
		// Position is read before the wrapped read, so each byte's mask index matches its offset
		// in the wrapped stream. Both reading and writing therefore need a stream that can report
		// Position.
		long position = this.Position;
		byte[] array = new byte[count];
		int read = this.GetBaseStream().Read(array, 0, count);
		for (int i = 0; i < read; i++)
		{
			buffer[i + offset] = this.Transform(array[i], position + (long)i);
		}
		return read;
	}
	public override long Seek(long offset, SeekOrigin origin)
	{
		return this.GetBaseStream().Seek(offset, origin);
	}
	public override void SetLength(long value)
	{
		this.GetBaseStream().SetLength(value);
	}
}
