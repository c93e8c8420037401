using System;

namespace Ace
{
	/// <summary>
	/// Specifies interval of transmitting PING-type messages and detecting communication session break.
	/// </summary>
	public struct PingSettings
	{
		/// <summary>
		/// Represents an instance configured to disable the ping mechanism.
		/// </summary>
		public static readonly PingSettings Disabled;

		static PingSettings()
		{
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="period">The period (interval) between transmissions of PING-type messages.</param>
		/// <param name="timeout">The timeout after last response from the other end; exceeding the timeout causes the session to be aborted.</param>
		/// <param name="retries">The number of retry attempts in case transmission fails, 0 for no retries.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <para>period is non-positive or larger than 2^24-1;</para>
		/// <para>timeout is non-positive or larger than 2^24-1;</para>
		/// <para>retries is negative or larger than 2^16-1;</para>
		/// </exception>
		public PingSettings(TimeSpan period, TimeSpan timeout, int retries)
		{
			double periodMilliseconds = period.TotalMilliseconds;
			if (periodMilliseconds <= 0 || periodMilliseconds > 0xffffff || (uint)periodMilliseconds == 0)
				throw new ArgumentOutOfRangeException(@"period");

			double timeoutMilliseconds = timeout.TotalMilliseconds;
			if (timeoutMilliseconds <= 0 || timeoutMilliseconds > 0xffffff || (uint)timeoutMilliseconds == 0)
				throw new ArgumentOutOfRangeException(@"timeout");

			if (retries < 0 || retries > 0xffff)
				throw new ArgumentOutOfRangeException(@"retries");

			value = Compose((uint)periodMilliseconds, (uint)timeoutMilliseconds, (uint)retries);
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="period">The period (interval) between transmissions of PING-type messages.</param>
		/// <param name="timeout">
		/// <para>The timeout after the last response from the other end; exceeding the timeout causes the session to be aborted.</para>
		/// <para>The timeout should be at least double the period plus some extra depending on the maximum roundtrip delay expected.</para>
		/// </param>
		/// <param name="retries">The number of retry attempts in case transmission fails, 0 for no retries.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <para>period is non-positive or larger than 2^24-1;</para>
		/// <para>timeout is non-positive or larger than 2^24-1;</para>
		/// <para>retries is negative or larger than 2^16-1;</para>
		/// </exception>
		public PingSettings(int period, int timeout, int retries)
		{
			if (period <= 0 || period > 0xffffff)
				throw new ArgumentOutOfRangeException(@"period");

			if (timeout <= 0 || timeout > 0xffffff)
				throw new ArgumentOutOfRangeException(@"timeout");

			if (retries < 0 || retries > 0xffff)
				throw new ArgumentOutOfRangeException(@"retries");

			value = Compose((uint)period, (uint)timeout, (uint)retries);
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="value">The value obtained by a call to <see cref="PingSettings.GetCompressedValue"/> from another instance.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <para>The composed value has a zero in period or timeout field.</para>
		/// </exception>
		public PingSettings(long value)
		{
			if (value != 0)
			{
				int actualPeriodMilliseconds = unchecked((int)(value >> 40) & 0xffffff), actualTimeoutMilliseconds = unchecked((int)(value >> 16) & 0xffffff);
				if (actualPeriodMilliseconds == 0 || actualTimeoutMilliseconds == 0)
					throw new ArgumentOutOfRangeException(@"value");
			}

			this.value = value;
		}

		/// <summary>
		/// Gets a value indicating whether the ping mechanism is disabled.
		/// </summary>
		public bool IsDisabled
		{
			get { return value == 0; }
		}

		/// <summary>
		/// Gets the period (interval) between transmissions of PING-type messages in milliseconds.
		/// </summary>
		/// <value>-1 if <see cref="IsDisabled"/> is true; otherwise a positive value.</value>
		public int PeriodMilliseconds
		{
			get
			{
				long v = value;
				if (v == 0)
					return -1;

				return unchecked((int)(v >> 40) & 0xffffff);
			}
		}

		/// <summary>
		/// Gets the timeout after the last response from the other end in milliseconds.
		/// </summary>
		/// <value>-1 if <see cref="IsDisabled"/> is true; otherwise a positive value.</value>
		public int TimeoutMilliseconds
		{
			get
			{
				long v = value;
				if (v == 0)
					return -1;

				return unchecked((int)(v >> 16) & 0xffffff);
			}
		}

		/// <summary>
		/// Gets the period (interval) between transmissions of PING-type messages.
		/// </summary>
		/// <value>A zero value if <see cref="IsDisabled"/> is true; otherwise a positive value.</value>
		public TimeSpan Period
		{
			get { return TimeSpan.FromMilliseconds(unchecked((int)(value >> 40) & 0xffffff)); }
		}

		/// <summary>
		/// Gets the timeout after the last response from the other end.
		/// </summary>
		/// <value>A zero value if <see cref="IsDisabled"/> is true; otherwise a positive value.</value>
		public TimeSpan Timeout
		{
			get { return TimeSpan.FromMilliseconds(unchecked((int)(value >> 16) & 0xffffff)); }
		}

		/// <summary>
		/// Gets the number of retry attempts in case transmission fails.
		/// </summary>
		/// <value>0 if <see cref="IsDisabled"/> is true; otherwise 0 or a positive value.</value>
		public int Retries
		{
			get { return (int)(value & 0xffff); }
		}

		/// <summary>
		/// Indicates whether the value of one instance is equal to another.
		/// </summary>
		/// <param name="a">First instance to compare.</param>
		/// <param name="b">Second instance to compare.</param>
		public static bool operator ==(PingSettings a, PingSettings b)
		{
			return a.value == b.value;
		}

		/// <summary>
		/// Indicates the value of one instance is unequal to another.
		/// </summary>
		/// <param name="a">First instance to compare.</param>
		/// <param name="b">Second instance to compare.</param>
		public static bool operator !=(PingSettings a, PingSettings b)
		{
			return a.value != b.value;
		}

		/// <summary>
		/// Gets information which can be used for serialization purposes or as constructor parameter.
		/// </summary>
		public long GetCompressedValue()
		{
			return value;
		}

		/// <summary>
		/// Returns a value indicating whether this instance is equal to a specified <see cref="PingSettings"/> value.
		/// </summary>
		/// <param name="value">A <see cref="PingSettings"/> value to compare.</param>
		public bool Equal(PingSettings value)
		{
			return this.value == value.value;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		public override int GetHashCode()
		{
			return this.value.GetHashCode();
		}

		/// <summary>
		/// Indicates whether this instance and a specified object are equal.
		/// </summary>
		/// <param name="obj">Another object to compare to.</param>
		/// <returns>
		/// true if <paramref name="obj"/> and this instance are the same type and represent the same value; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			return obj is PingSettings && Equal((PingSettings)obj);
		}

		private static long Compose(uint period, uint timeout, uint retries)
		{
			return (((long)period << 24) | timeout) << 16 | retries;
		}

		private readonly long value;
	}
}
