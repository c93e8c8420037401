/*
 * Stores bytes as characters in a SecureString, with each byte shifted up by one. A read copies
 * the whole string into unmanaged memory, reads one character, and zero-frees the copy before
 * returning. Writing past the end pads the gap with encoded zero bytes, so the buffer has no
 * holes.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;

internal sealed class SecureCharBuffer : IByteStream, IDisposable
{
	private SecureString chars = new SecureString();
	public int GetLength()
	{
		return this.chars.Length;
	}
	public IByteStream Slice()
	{
		return new SecureCharBuffer();
	}
	public void ReadByteAt(int index, out byte result)
	{
		if (index < 0 || index >= this.GetLength())
		{
			throw new ArgumentOutOfRangeException();
		}
		IntPtr pointer = IntPtr.Zero;
		char c = '\0';
		try
		{
			pointer = Marshal.SecureStringToGlobalAllocUnicode(this.chars);
			// Unicode characters take two bytes each, so character i sits at byte offset i*2.
			c = (char)Marshal.ReadInt16(pointer, index * 2);
			result = SecureCharBuffer.ToByte(c, index);
		}
		finally
		{
			ArrayFiller.Fill(ref c);
			if (pointer != IntPtr.Zero)
			{
				Marshal.ZeroFreeGlobalAllocUnicode(pointer);
			}
		}
	}
	public void WriteByteAt(int index, ref byte value)
	{
		int length = this.chars.Length;
		// For example, with length 2 and index 4, encoded zeros are appended at positions 2 and 3,
		// then the value is appended at 4. An index below the length overwrites in place.
		while (true)
		{
			if (length > index)
			{
				this.chars.SetAt(index, SecureCharBuffer.ToChar(value, index));
				break;
			}
			if (length == index)
			{
				this.chars.AppendChar(SecureCharBuffer.ToChar(value, length));
				break;
			}
			this.chars.AppendChar(SecureCharBuffer.ToChar((byte)0, length));
			length++;
		}
	}
	private static char ToChar(byte value, int position)
	{
		return (char)(value + 1);
	}
	private static byte ToByte(char value, int position)
	{
		return (byte)(value - '\u0001');
	}
	public void Flush()
	{
		this.chars.Clear();
	}
	public void Dispose()
	{
		this.chars.Dispose();
		this.chars = null;
	}
}
