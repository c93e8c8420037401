/*
 * Rebuilds frames from a byte stream in which 0x5E 0xFF stands for a literal 0x5E, and 0x5E
 * followed by any other byte starts a new frame.
 */
using System;

internal sealed class FrameAssembler
{
	const int header1 = '^', header2 = 0xFF; // \x5E\xFF stands for an escaped \x5E

	readonly int headerSize;
	byte[] data;
	int position = 0;
	bool header1Received = false;
	
	internal FrameAssembler(int aHeaderSize)
	{
		// 261 bytes for a two-byte header, exactly the largest frame HasCompleteFrame allows (2 +
		// 255 + 4).
		data = new byte[259 + aHeaderSize];
		headerSize = aHeaderSize;
		Reset();
	}
	
	internal bool HasCompleteFrame()
	{
		if(position < headerSize + 2)
			return false;
						
		// A nonzero low nibble marks a four-byte status frame. Otherwise byte headerSize+1 gives
		// the length: 5 means 2 + 5 + 4 = 11 bytes.
		if((data[0] & 15) != 0)
			return true;
			
		return (position == headerSize + data[headerSize + 1] + 4);
	}
			
	internal byte[] TakeFrame()
	{
		byte[] frame = new byte[position];
		if(position > 0)
			Buffer.BlockCopy(data, 0, frame, 0, position);
			
		return frame;
	}
	
	internal bool PushByte(byte controlValue)
	{
		// Bytes are refused until Reset once a frame is complete.
		if(HasCompleteFrame())
			return false;

		if(controlValue == header1)
		{
			if(header1Received)
			{
				position = 0;
			}
			else
			{
				header1Received = true;
			}
		}
		else
		{
			if(header1Received)
			{
				header1Received = false;
				if(controlValue == header2)
					controlValue = header1;
				else
					position = 0;
			}
			AppendData(controlValue);
		}
		return true;
	}
	
	internal void Reset()
	{
		position = 0;
		header1Received = false;
	}

	void AppendData(byte value)
	{
		int newPosition = position + 1;
		if(newPosition > data.Length)
			Resize(newPosition);
			
		data[position] = value;
		position = newPosition;
	}
	
	void Resize(int minimalSize)
	{
		int newLength = Math.Max(data.Length << 1, minimalSize);
		byte[] newData = new byte[newLength];
		Buffer.BlockCopy(src: data, srcOffset: 0, dst: newData, dstOffset: 0, count: Math.Min(data.Length, newLength));
		data = newData;
	}
}
