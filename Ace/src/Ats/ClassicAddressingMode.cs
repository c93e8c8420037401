namespace Ace.Ats
{
	/// <summary>
	/// Width of the classic panel address.
	/// </summary>
	public enum ClassicAddressingMode
	{
		SixteenBit,
	}
}
