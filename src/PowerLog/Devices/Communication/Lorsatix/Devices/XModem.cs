/*
 * Opens a serial port from the name and baud rate given to the constructor and runs a one-byte
 * baud handshake on it. ComOpen must succeed first: every other method does nothing while
 * SerialPort is null, and a failed open leaves it null. PredatorCheck sends the baud-check byte
 * and waits for one reply byte. It then calls DrainReads to discard any trailing bytes and set the
 * working timeout.
 */
namespace Devices.Communication.Lorsatix.Devices
{
	using global::Common.Interfaces;
	using System;
	using System.IO.Ports;

	public class XModem
	{
		public const byte SOH = 0x01;
		public const byte STX = 0x02;
		public const byte EOT = 0x04;
		public const byte ACK = 0x06;
		public const byte NAK = 0x15;
		public const byte CAN = (0x18);
		public const byte CTRLZ = 0x1A;

		public const byte FREEDOM_BAUD_CHECK = 0x5a;
		public const byte FREEDOM_BAUD_CHECK_RESPONSE = 0x47;
		public const byte FREEDOM_SEND_FRG = 0x5b;
		public const byte FREEDOM_GET_FRG = 0x5c;
		public const byte FREEDOM_GET_INFO = 0x5d;

		public const byte START_COMMUNICATION_OLD = 0x1A;
		public const byte XMODEM_ACK = (byte)'\x06';
		public const byte XMODEM_NACK = (byte)'\x15';
		public const int DLY_1S = 1000;
		public const int MAXRETRANS = 25;

		private string Port;
		private int BaudRate;
		private ILog Logger;

		public SerialPort SerialPort { get; private set; }

		public XModem() { }

		public XModem(string port, int baudrate, ILog logger)
		{
			this.Port = port;
			this.BaudRate = baudrate;
			this.Logger = logger;
		}

		/// <summary>
		/// Builds a fresh port on each call. If Open throws (for example when the port is missing
		/// or busy), the port is disposed and set to null, the message is logged at debug level,
		/// and false is returned.
		/// </summary>
		public bool ComOpen()
		{
			bool ret = false;
			SerialPort = new SerialPort();

			if (SerialPort.IsOpen)
			{
				SerialPort.Close();
			}

			SerialPort.PortName = Port;
			SerialPort.BaudRate = BaudRate;

			if (SerialPort != null)
			{
				try
				{
					SerialPort.ReadTimeout = SerialPort.WriteTimeout = DLY_1S;
					SerialPort.Open();
					ret = true;
				}
				catch (Exception e)
				{
					SerialPort.Dispose();
					SerialPort = null;
					Logger?.Debug("Serial Port Exception: {0}", e.Message);
				}
			}
			return ret;
		}

		public void FlushInput()
		{
			if (SerialPort != null)
			{
				try
				{
					SerialPort.DiscardInBuffer();
				}
				catch (InvalidOperationException) { }
			}
		}

		public void ComClose()
		{
			if (SerialPort?.IsOpen ?? false)
			{
				SerialPort.Close();
			}
		}
		public bool PredatorCheck()
		{
			bool ret = false;
			if (SerialPort != null)
			{
				SerialPort.BaseStream.Flush();

				// Waits up to ten seconds for the reply; a timeout throws inside the try and is
				// swallowed, so the result stays false.
				SerialPort.ReadTimeout = SerialPort.WriteTimeout = DLY_1S * 10;

				try
				{
					SerialPort.Write(new[] { FREEDOM_BAUD_CHECK }, 0, 1);
					int v = SerialPort.ReadByte();

					// Any reply, even a wrong one, triggers the drain, which reads with 500 ms
					// timeouts and then leaves both timeouts at 2000 ms.
					if (v != -1)
					{
						DrainReads(500, DLY_1S * 2);
					}
					ret = (v == FREEDOM_BAUD_CHECK_RESPONSE);
				}
				catch { }
			}
			return ret;
		}

		/// <summary>
		/// Reads and discards bytes until a read times out, then sets both timeouts to newTimeout.
		/// SerialPort.ReadByte throws TimeoutException on timeout rather than returning -1, so the
		/// catch is what normally ends the loop.
		/// </summary>
		public void DrainReads(int drainTimeout, int newTimeout)
		{
			if (SerialPort != null)
			{
				SerialPort.BaseStream.Flush();
				SerialPort.ReadTimeout = SerialPort.WriteTimeout = drainTimeout;
				try
				{
					//	Drain the incoming buffer
					while (SerialPort.ReadByte() != -1) { }
				}
				catch { }
				SerialPort.ReadTimeout = SerialPort.WriteTimeout = newTimeout;
			}
		}
	}
}
