/*
 * Tells OnLine subscribers whether the modem entered (DataMode true) or left the connected state;
 * ModemChannel raises the shared Online and Offline instances.
 */
using System;

namespace Ace.Communication
{
	public class ModemLineEventArgs: EventArgs
	{
		public static readonly ModemLineEventArgs				Online							= new ModemLineEventArgs(true);
		public static readonly ModemLineEventArgs				Offline							= new ModemLineEventArgs(false);

		public bool												DataMode
		{
			get
			{
				return this.dataMode;
			}
		}

		public															ModemLineEventArgs(bool dataMode)
		{
			SetMode(dataMode);
		}

		private void											SetMode(bool dataMode)
		{
			this.dataMode = dataMode;
		}

		private bool											dataMode;
	}
}
