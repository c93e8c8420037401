/// <summary>
/// A growable byte store read and written by index (SecureCharBuffer); Slice makes an empty one of
/// the same kind and Flush clears it.
/// </summary>
internal interface IByteStream
{
	int GetLength();
	IByteStream Slice();
	void ReadByteAt(int index, out byte result);
	void WriteByteAt(int index, ref byte value);
	void Flush();
}

/// <summary>
/// Wipes a copy of a secret once it is no longer needed.
/// </summary>
internal static class ArrayFiller
{
	public static void Fill(ref char value)
	{
		value = '\0';
	}
}
