using System;

namespace Ace.Ats
{
	/// <summary>
	/// A fault reply from the panel, with the panel's fault code.
	/// </summary>
	[Serializable]
	public class AtsFaultException : Exception
	{
		private readonly int code;

		public AtsFaultException(int code, string message)
			: base(message)
		{
			this.code = code;
		}

		public AtsFaultException(string message, int code)
			: this(code, message)
		{
		}

		public int Code
		{
			get { return code; }
		}
	}
}
