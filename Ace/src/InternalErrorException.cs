using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Ace
{
	/// <summary>
	/// The exception that is thrown when an unrecoverable condition is found.
	/// 
	/// This can for instance mean that a security hardening feature triggered. 
	/// Depending on your use-case the exception details may be safe to output to logs and/or on the end-user.
	/// </summary>
	[Serializable]
	public partial class InternalErrorException : Exception, ISerializable
	{
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="message">The message.</param>
		public InternalErrorException(string message)
			: this(message, null)
		{
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public InternalErrorException(string message, Exception innerException)
			: base(message, innerException)
		{
			HResult = unchecked((int)0x8007054F);
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// The <see cref="SerializationInfo"/> object containing the information is invalid.
		/// </exception>
		/// <param name="info">The <see cref="SerializationInfo"/> object containing the information required to initialize the new instance.</param>
		/// <param name="context">The contextual information about the source or destination.</param>
		protected InternalErrorException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			code = info.GetInt32(@"Code");
		}

		/// <summary>
		/// Gets the code.
		/// </summary>
		/// <value>The code.</value>
		public int Code
		{
			get { return code; }
		}

		/// <summary>
		/// When overridden in a derived class, sets the <see cref="SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// The <see cref="SerializationInfo"/> object containing the information is invalid.
		/// </exception>
		/// <exception cref="System.Security.SecurityException">
		/// The caller does not have the required permission.
		/// </exception>
		/// <filterpriority>1</filterpriority>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(@"Code", code);
		}

		private int code;
	}
}
