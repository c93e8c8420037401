/// <summary>
/// Holds a nested session type that, when constructed, keeps its id and the managed id of the
/// creating thread; its other fields start at zero.
/// </summary>
internal static class SessionTypes
{

	#region Неопределенная задача

	internal sealed class ThreadAffineSession: SessionBase<int>, ISessionItem, IResultSource<int>, IThreadAffine, ITrackable
	{

		private int id;
		private int state;
		private int threadId;
		private int counter;
		public int priority;

		[System.Diagnostics.DebuggerHidden]
		public ThreadAffineSession(int Id)
		{
			id = Id;
			threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
	}

	#endregion
}
