/*
 * Drives an AT-command modem over the serial channel, where commandMode is true while connected
 * and false while the modem takes commands. OnData splits incoming bytes by mode: in the command
 * state they form replies, where CONNECT switches to the connected state and other replies go to a
 * waiting caller through the response field and Monitor.Pulse. In the connected state bytes pass
 * through as data until NO CARRIER is matched. Leaving the connected state sends "+++" after a
 * guard delay and waits for OK.
 */
using System;
using System.Text;

using System.IO.Ports;
using System.Threading;

namespace Ace.Communication
{
	public partial class ModemChannel: SerialPortChannel
	{
		public const int										MinimumEscapePrompDelay			= 0;
		public const int										MaximumEscapePromptDelay		= 4000;

		/// <summary>
		/// Latin-1 (code page 28591) with exception fallbacks, so a character above U+00FF makes
		/// GetBytes throw instead of sending a substitute.
		/// </summary>
		private static readonly Encoding						Encoding						= Encoding.GetEncoding(28591, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);

		public int												EscapePromptDelay
		{
			get
			{
				return this.escapePromptDelay;
			}
			set
			{
				if ((value < MinimumEscapePrompDelay) || (value > MaximumEscapePromptDelay))
					throw new ArgumentException(ErrorMessages.InvalidArgument(), "value");

				this.escapePromptDelay = value;
			}
		}

		public event EventHandler<ModemLineEventArgs>			OnLine;
		public event EventHandler<ModemEchoEventArgs>			OnEcho;

		private bool											commandMode						= false;
		private byte[]											response						= null;
		/// <summary>
		/// Guard time in milliseconds before "+++", kept between 0 and 4000 by EscapePromptDelay.
		/// </summary>
		private int												escapePromptDelay				= 1000;
		
		private sealed partial class							EscapeMatcher
		{
			private int											index							= 0;

			internal static readonly byte[]						noCarrierSequence				= { (byte)'N', (byte)'O', (byte)' ', (byte)'C', (byte)'A', (byte)'R', (byte)'R', (byte)'I', (byte)'E', (byte)'R' };
		}

		private sealed partial class							DataBuffer
		{
			private int											start							= 0;
			private int											end								= 0;
			private int											cr								= 0;
			private readonly byte[]								buffer							= new byte[4096];
		}

		private readonly EscapeMatcher							missingCarrierDetector			= new EscapeMatcher();
		private readonly DataBuffer								responseBuffer					= new DataBuffer();

		private readonly object									commandLock						= new object();		// for WriteCommand
		private readonly object									commandResponseLock				= new object();		// for responseBuffer (commandMode) and response (commandMode)
		private bool											responseExpected				= false;			// signals that we want to receive response from the modem in command mode
		private int												lastActivityTicks				= 0;

		public bool												WriteCommand(string command, int timeout)
		{
			byte[] commandBytes = ModemChannel.Encoding.GetBytes(command);
			if (!ValidateAtCommand(commandBytes))
				throw new ArgumentException(ErrorMessages.InvalidArgument());

			lock (this.commandLock)
			{
				lock (this.commandResponseLock)
				{
					if (this.commandMode)
					{
						// While connected, the only command accepted is five bytes with H0 at
						// positions 2 and 3, such as ATH0 plus CR; the escape runs before it is
						// sent.
						if ((commandBytes.Length != 5) || (commandBytes[2] != 'H') || (commandBytes[3] != '0'))
							throw new InvalidOperationException(ErrorMessages.InvalidCommand());

						ExitCommandMode();
					}

					base.Write(commandBytes, 0, commandBytes.Length);

					this.responseExpected = true;

					try
					{
						// Wait releases only commandLock, so OnProtocolData can pulse it, while
						// commandResponseLock stays held and Write blocks until this returns true
						// on a reply or false on timeout.
						return Monitor.Wait(this.commandLock, timeout);
					}
					finally
					{
						this.responseExpected = false;
					}
				}
			}
		}

		public override void										Write(byte[] buffer, int offset, int count)
		{
			// For when we're on-line and want to send data to the modem in it
			lock (this.commandResponseLock)
			{
				if (!this.commandMode)
					throw new InvalidOperationException(ErrorMessages.NotOpened());

				base.Write(buffer, offset, count);

				this.lastActivityTicks = Environment.TickCount;
			}
		}

		protected internal override void							InternalOpen(SerialPort serialPort)
		{
			base.InternalOpen(serialPort);

			this.commandMode = false;
			this.responseBuffer.Reset();
		}

		protected internal override void						InternalClose(bool explicitClose)
		{
			if (this.commandMode)
			{
				ExitCommandMode();

				byte[] command = { (byte)'A', (byte)'T', (byte)'H', (byte)'0', (byte)13 };
				InternalWrite(command, 0, command.Length);
			}

			base.InternalClose(explicitClose);
		}

		protected internal override void						OnData(object sender, CommunicationChannelDataReceivedEventArgs eventArgs)
		{
			byte[] buffer = eventArgs.Buffer;
			int offset = eventArgs.Offset;
			int count = eventArgs.Count;

			while (count > 0)
			{
				// The mode can flip inside one buffer, so each handler returns how many bytes it
				// consumed and the rest goes to whichever handler the new mode selects.
				int used = this.commandMode ? OnCommandData(buffer, offset, count) : OnProtocolData(buffer, offset, count);
				offset += used;
				count -= used;
			}
		}

		private static bool										ValidateAtCommand(byte[] command)
		{
			if (command.Length < 3)		// minimum of 3 bytes
				return false;
			// Accepts "AT" or "at" but not mixed case; the last byte must be CR and the bytes
			// between must be 33 to 126, so ATZ plus CR passes and "AT Z" plus CR fails on the
			// space.
			if (((command[0] != (byte)'A') || (command[1] != (byte)'T')) && ((command[0] != (byte)'a') || (command[1] != (byte)'t')))
				return false;
			if (command[command.Length - 1] != 13)
				return false;

			for (int i = 2; i < command.Length - 1; ++i)
			{
				if ((command[i] <= 32) || (command[i] >= 127))
					return false;
			}

			return true;
		}

		private int												OnCommandData(byte[] buffer, int offset, int count)
		{
			int bp = this.missingCarrierDetector.Match(buffer, offset, count);

			if (bp < 0)
			{
				// notify
				DataReceived(buffer, offset, count);
				return count;
			}

			// For a match at bp, bytes before bp - 11 go out as data and bp - 1 - offset bytes
			// count as consumed; e.g. offset 0 and bp 20 deliver 9 bytes and consume 19, and the
			// rest goes to OnProtocolData.
			int used = (bp - 11) - offset;
			if (used > 0)
				DataReceived(buffer, offset, used);

			this.commandMode = false;
			Thread.MemoryBarrier();

			this.responseBuffer.Reset();
			// The matched text is fed into the response buffer so it is handled as a reply now
			// that the command state is back.
			this.responseBuffer.Receive(EscapeMatcher.noCarrierSequence, 0, EscapeMatcher.noCarrierSequence.Length);

			ForwardEvent(OnLine, ModemLineEventArgs.Offline);

			return (bp - 1) - offset;
		}

		private int												OnProtocolData(byte[] buffer, int offset, int count)
		{
			int bp = this.responseBuffer.Receive(buffer, offset, count);
			if (bp < 0)
				return count;

			byte[] response = this.responseBuffer.GetBytes();

			if (response.Length == 0)
				return bp - offset;

			// Lines starting with AT are the modem's echo of the command and are not handed over
			// as the reply.
			bool atCommand = (response.Length >= 2) && (((response[0] == (byte)'A') && (response[1] == (byte)'T')) || ((response[0] == (byte)'a') && (response[1] == (byte)'t')));

			lock (this.commandLock)
			{
				if (this.responseExpected && !atCommand)
				{
					this.response = response;

					Monitor.Pulse(this.commandLock);

					ForwardEvent<ModemEchoEventArgs>(this.OnEcho, new ModemEchoEventArgs(response));
				}
			}

			const string CONNECTED = "CONNECT";

			// Can be "CONNECT" or "CONNECT XYZ", where XYZ can be one of the modulation formats
			if ((response.Length >= CONNECTED.Length) && (response.Length < 255) && (response[0] == (byte)'C') && (response[1] == (byte)'O') && (response[2] == (byte)'N') && (response[3] == (byte)'N') && (response[4] == (byte)'E') && (response[5] == (byte)'C') && (response[6] == (byte)'T'))
			{
				// CONNECT must end the line or be followed by a space, so "CONNECT 9600" connects
				// but "CONNECTED" does not.
				if ((response.Length == 7) || (response[7] == 32))
				{
					this.commandMode = true;
					this.lastActivityTicks = Environment.TickCount;
					Thread.MemoryBarrier();

					this.missingCarrierDetector.Reset();

					ForwardEvent(OnLine, ModemLineEventArgs.Online);
				}
			}

			return bp - offset;
		}

		private void											ForwardEvent<T>(EventHandler<T> handler, T eventArgs)
			where T																: EventArgs
		{
			if (handler == null)
				return;

			// Make sure that the user can't cause us harm or lock up
			AsyncCallback callback = delegate(IAsyncResult result)
			{
				try
				{
					handler.EndInvoke(result);
				}
				catch (Exception ex)
				{
					ForwardException(ex);
				}
			};
			try
			{
				// BeginInvoke runs the handler off this thread, so a slow subscriber does not
				// stall incoming data; its exceptions surface in EndInvoke and go to
				// ForwardException.
				handler.BeginInvoke(this, eventArgs, callback, null);
			}
			catch (Exception ex)
			{
				ForwardException(ex);
			}
		}

		private void											ExitCommandMode()
		{
			lock (this.commandLock)
			{
				// Clearing commandMode first routes incoming bytes to OnProtocolData, where the OK
				// reply can be seen.
				this.commandMode = false;

				int delay = this.escapePromptDelay;

				if (delay > 0)
				{
					int elapsed = Environment.TickCount - this.lastActivityTicks;
					// Sleeps out the rest of the guard time, e.g. a delay of 1000 with 400 ms
					// since the last activity sleeps 600; an elapsed time of zero or less skips
					// the sleep.
					if ((elapsed > 0) && (elapsed < delay))
						Thread.Sleep(delay - elapsed);
				}

				byte[] escapePrompt = { (byte)'+', (byte)'+', (byte)'+' };
				InternalWrite(escapePrompt, 0, escapePrompt.Length);

				// Wait for a while for our result
				try
				{
					int start = Environment.TickCount;
					int stop = start + 3000;
					this.responseExpected = true;

					// The deadline stays fixed 3000 ms after the escape; each non-OK reply only
					// moves start, so later waits get what remains, and OK or a timeout ends the
					// loop.
					while ((stop - start > 0) && Monitor.Wait(this.commandLock, stop - start))
					{
						byte[] response = this.response;
						this.response = null;

						if ((response.Length == 2) && (response[0] == (byte)'O') && (response[1] == (byte)'K'))
							break;

						start = Environment.TickCount;
					}
				}
				finally
				{
					this.responseExpected = false;
				}
			}
		}
	}
}
