/*
 * Opens a serial port and relays its bytes through a ChannelReader, whose listener calls OnData
 * and OnListenerException. The Open overloads only build a SerialPort for InternalOpen, while
 * InternalWrite, InternalOpen, InternalClose and OnData are what ModemChannel overrides or calls.
 * synchLock guards opening, writing and explicit closing. The error flag, set on dispose, makes
 * public calls throw ObjectDisposedException.
 */
using System;
using System.Text;

using System.IO.Ports;
using System.Threading;

namespace Ace.Communication
{
	public class SerialPortChannel: AbstractCommunicationChannel
	{
		public																			SerialPortChannel()
		{
			this.eventListener = new ChannelListener(new EventHandler<CommunicationChannelDataReceivedEventArgs>(OnData), new UnhandledExceptionEventHandler(OnListenerException));
		}

		private readonly ICommunicationChannelListener					eventListener;
		private bool													error					= false;
		private SerialPort												serialPort;
		private ChannelReader											writer;
		private readonly object											synchLock				= new object();

		public void																		Open(string portName)
		{
			// Set only by Dispose; Open, Close and Write all check it first.
			if (this.error)
				throw new ObjectDisposedException("SerialPortChannel");

			InternalOpen(new SerialPort(portName));
		}

		public void																		Open(string portName, int baudRate)
		{
			if (this.error)
				throw new ObjectDisposedException("SerialPortChannel");

			InternalOpen(new SerialPort(portName, baudRate));
		}

		public void																		Open(string portName, int baudRate, Parity parity)
		{
			if (this.error)
				throw new ObjectDisposedException("SerialPortChannel");

			InternalOpen(new SerialPort(portName, baudRate, parity));
		}

		public void																		Open(string portName, int baudRate, Parity parity, int dataBits)
		{
			if (this.error)
				throw new ObjectDisposedException("SerialPortChannel");

			InternalOpen(new SerialPort(portName, baudRate, parity, dataBits));
		}

		public void																		Open(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
		{
			if (this.error)
				throw new ObjectDisposedException("SerialPortChannel");

			InternalOpen(new SerialPort(portName, baudRate, parity, dataBits, stopBits));
		}

		public void																		Close()
		{
			if (this.error)
				throw new ObjectDisposedException("SerialPortChannel");

			lock (this.synchLock)
			{
				if (this.serialPort == null)
					throw new InvalidOperationException(ErrorMessages.NotOpened());

				InternalClose(true);
			}
		}

		public override void															Write(byte[] buffer, int offset, int count)
		{
			if (this.error)
				throw new ObjectDisposedException("SerialPortChannel");

			InternalWrite(buffer, offset, count);
		}

		/// <summary>
		/// Skips the disposed check in Write; ModemChannel uses it to send the escape and hang-up
		/// bytes.
		/// </summary>
		protected internal void															InternalWrite(byte[] buffer, int offset, int count)
		{
			lock (this.synchLock)
			{
				if (this.writer == null)
					throw new InvalidOperationException(ErrorMessages.NotOpened());

				this.writer.Write(buffer, offset, count);
			}
		}

		protected internal virtual void													InternalOpen(SerialPort serialPort)
		{
			lock (this.synchLock)
			{
				// A channel holds at most one port, so Close must run before another Open.
				if (this.serialPort != null)
					throw new InvalidOperationException(ErrorMessages.AlreadyOpened());

				serialPort.DtrEnable = true;
				serialPort.RtsEnable = true;
				serialPort.ReceivedBytesThreshold = 1;
				// Reads time out after 1000 ms; a write timeout of -1 makes writes wait
				// indefinitely.
				serialPort.ReadTimeout = 1000;
				serialPort.WriteTimeout = -1;

				serialPort.Open();

				serialPort.Encoding = Encoding.GetEncoding(28591, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);		// latin-1

				// Stored only after Open succeeds, so a failed Open leaves the channel closed.
				this.serialPort = serialPort;
				this.writer = new ChannelReader(serialPort.BaseStream, false, 4096);

				this.writer.AddListener(this.eventListener);
			}
		}

		protected internal virtual void													InternalClose(bool explicitClose)
		{
			// Exchange hands each reference to one caller, so repeated or concurrent closes
			// dispose the reader and the port at most once.
			ChannelReader writer = Interlocked.Exchange(ref this.writer, null);
			if (writer != null)
			{
				// The listener is detached only on an explicit close; the finalizer path only
				// disposes.
				if (explicitClose)
					writer.RemoveListener(this.eventListener);

				writer.Dispose();
			}

			SerialPort serialPort = Interlocked.Exchange(ref this.serialPort, null);
			if (serialPort != null)
				serialPort.Dispose();
		}

		protected internal virtual void													OnData(object sender, CommunicationChannelDataReceivedEventArgs eventArgs)
		{
			DataReceived(eventArgs.Buffer, eventArgs.Offset, eventArgs.Count);
		}

		protected override void															Dispose(bool explicitDispose)
		{
			try
			{
				if (explicitDispose && !this.error)
				{
					// The flag is set before closing, so public calls throw from here on.
					this.error = true;
					Thread.MemoryBarrier();
				}
			}
			finally
			{
				if (explicitDispose)
				{
					// An explicit dispose closes under synchLock like Close does; the finalizer
					// path does not take the lock.
					lock (this.synchLock)
					{
						InternalClose(explicitDispose);
					}
				}
				else
					InternalClose(explicitDispose);

				base.Dispose(explicitDispose);
			}
		}

		private void																	OnListenerException(object sender, UnhandledExceptionEventArgs eventArgs)
		{
			// An exception object that is not an Exception arrives as null.
			ForwardException(eventArgs.ExceptionObject as Exception);
		}
	}
}
