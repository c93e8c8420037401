/*
 * An in-memory byte source that PrimitiveReader reads from. Besides stream-like reads it lets the
 * reader decode straight out of its array: GetBuffer and GetOffset give the bytes at the current
 * position, and Advance moves past them. Multi-byte integers are little-endian. After Close it
 * can no longer be read.
 */
using System;
using System.IO;

internal sealed class BufferedByteSource
{
	private byte[] buffer;
	private int position;

	public BufferedByteSource(byte[] buffer)
	{
		if (buffer == null)
		{
			throw new ArgumentNullException();
		}
		this.buffer = buffer;
	}
	public bool CanRead()
	{
		return this.buffer != null;
	}
	public bool CanSeek()
	{
		return this.buffer != null;
	}
	public long GetPosition()
	{
		this.EnsureOpen();
		return this.position;
	}
	public void Seek(long position)
	{
		this.Seek(position, SeekOrigin.Begin);
	}
	public void Seek(long offset, SeekOrigin origin)
	{
		this.EnsureOpen();
		long target = offset + (origin == SeekOrigin.Begin ? 0 : origin == SeekOrigin.Current ? this.position : this.buffer.Length);
		if (target < 0 || target > this.buffer.Length)
		{
			throw new ArgumentOutOfRangeException();
		}
		this.position = (int)target;
	}
	public int ReadByte()
	{
		this.EnsureOpen();
		return this.position < this.buffer.Length ? this.buffer[this.position++] : -1;
	}
	public int Read(byte[] bytes, int offset, int count)
	{
		int start = this.GetOffset();
		count = this.Advance(count);
		Buffer.BlockCopy(this.buffer, start, bytes, offset, count);
		return count;
	}
	public int ReadInt32()
	{
		int start = this.GetOffset();
		if (this.Advance(4) < 4)
		{
			this.position = start;
			throw new EndOfStreamException();
		}
		return this.buffer[start] | this.buffer[start + 1] << 8 | this.buffer[start + 2] << 16 | this.buffer[start + 3] << 24;
	}
	public byte[] GetBuffer()
	{
		this.EnsureOpen();
		return this.buffer;
	}
	public int GetOffset()
	{
		this.EnsureOpen();
		return this.position;
	}
	/// <summary>
	/// Moves past up to count bytes and returns how many there were.
	/// </summary>
	public int Advance(int count)
	{
		this.EnsureOpen();
		count = Math.Max(0, Math.Min(count, this.buffer.Length - this.position));
		this.position += count;
		return count;
	}
	public void Close()
	{
		this.buffer = null;
	}
	private void EnsureOpen()
	{
		if (this.buffer == null)
		{
			throw new ObjectDisposedException(null);
		}
	}
}
