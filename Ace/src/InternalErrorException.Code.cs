using System;
using System.Globalization;

namespace Ace
{
	public partial class InternalErrorException
	{
		/// <summary>
		/// Initializes a new instance for an internal error code; the message carries the code.
		/// </summary>
		/// <param name="code">The code.</param>
		public InternalErrorException(int code)
			: this(code, null)
		{
		}

		/// <summary>
		/// Initializes a new instance for an internal error code.
		/// </summary>
		/// <param name="code">The code.</param>
		/// <param name="innerException">The inner exception.</param>
		public InternalErrorException(int code, Exception innerException)
			: this(@"0x" + code.ToString(@"X", CultureInfo.InvariantCulture), innerException)
		{
			this.code = code;
		}
	}
}
