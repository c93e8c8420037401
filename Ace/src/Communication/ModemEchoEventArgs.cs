/*
 * Carries the text of a modem reply for the OnEcho event.
 */
using System;

using System.Text;

namespace Ace.Communication
{
	public class ModemEchoEventArgs: EventArgs
	{
		private string											echo;

		public string											Echo
		{
			get
			{
				return this.echo;
			}
		}

		public															ModemEchoEventArgs(string echo)
		{
			this.echo = echo;
		}

		/// <summary>
		/// Decodes each byte as one Latin-1 character (code page 28591).
		/// </summary>
		internal														ModemEchoEventArgs(byte[] echo)
			: this(Encoding.GetEncoding(28591).GetString(echo))
		{
		}
	}
}
