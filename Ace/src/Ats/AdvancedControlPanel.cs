/*
 * Helpers of the advanced panel. MakeEncryptionKey turns the password pieces (up to 12 decimal
 * digits each) into an AES key: every piece becomes its value as 8 big-endian bytes, so two, three
 * and four pieces give 16, 24 and 32 bytes, the sizes SecureChannelSession.SetCipherKey takes.
 */
using System;
using System.Globalization;

namespace Ace.Ats
{
	public static class AdvancedControlPanel
	{
		public static byte[] MakeEncryptionKey(string[] parts)
		{
			byte[] key = new byte[parts.Length * 8];
			for (int i = 0; i < parts.Length; i++)
			{
				ulong value = parts[i].Length == 0 ? 0 : ulong.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture);
				for (int b = 7; b >= 0; b--, value >>= 8)
					key[i * 8 + b] = (byte)value;
			}
			return key;
		}
	}
}
