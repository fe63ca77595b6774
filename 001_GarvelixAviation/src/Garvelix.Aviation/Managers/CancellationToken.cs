namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a mean to enable cooperative delayed cancellation of tasks.
	/// </summary>
	public class CancellationToken
	{
		/// <summary>
		/// Volatile so pollers on other threads see Cancel without locking.
		/// </summary>
		private volatile bool cancelled = false;

		public CancellationToken()
		{
		}

		public bool Cancelled
		{
			get { return cancelled;  }
		}

		public void Cancel()
		{
			cancelled = true;
		}
	}
}
