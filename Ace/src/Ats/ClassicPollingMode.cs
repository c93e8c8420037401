namespace Ace.Ats
{
	/// <summary>
	/// What the classic panel is polled for: nothing, alarms, access events or both.
	/// </summary>
	public enum ClassicPollingMode
	{
		None = 0,
		Alarm,
		Access,
		Both,
	}
}
