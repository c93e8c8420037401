using DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.CommandProcessors.Disconnect
{
	public class CloseConnectionCmdStateObject : ICommandStateObject
		{


		/// <summary>
		/// Method called every time before the ATS command is sent.
		/// Should return an indication of whether the state object is
		/// appropriately set to proceed.
		/// </summary>
		/// <returns></returns>
		public bool CanBuildRequest()
		{
			return true;
		}

		public bool Result { get; set; }
	}
}
