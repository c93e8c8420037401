using System;

namespace Ace.Communication
{
	/// <summary>
	/// Makes a new name on each call: the prefix followed by a fresh GUID, so named events of
	/// different channels and processes never meet.
	/// </summary>
	internal sealed class ChannelKeyGenerator
	{
		private readonly string prefix;

		internal ChannelKeyGenerator(string prefix)
		{
			this.prefix = prefix;
		}

		internal string Next()
		{
			return this.prefix + Guid.NewGuid().ToString("N");
		}
	}
}
