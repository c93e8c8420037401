namespace Ace.Communication
{
	/// <summary>
	/// The byte buffer an ATS host object exposes (AtsCommunicationChannel.TryWrapChannel wraps it):
	/// SetText names the event the host signals when data is ready.
	/// </summary>
	internal interface IComBuffer
	{
		void SetText(string eventName);
		void ReadBuffer(int size, byte[] buffer, out int read);
		void WriteBuffer(int count, byte[] buffer);
		void Reset();
	}
}
