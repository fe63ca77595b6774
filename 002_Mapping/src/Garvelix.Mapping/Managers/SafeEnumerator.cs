using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Garvelix.Mapping.Managers
{
	/// <summary>
	/// Enumerator which locks the given object while enumerating its contents. The lock is
	/// released when the enumerator is disposed.
	/// </summary>
	/// <typeparam name="T">The type of the enumerated items.</typeparam>
	public class SafeEnumerator<T> : IEnumerator<T>
	{
		private IEnumerator<T> inner;
		private object sync;

		/// <summary>
		/// Creates a new safe enumerator.
		/// </summary>
		/// <param name="inner">The enumerable to enumerate.</param>
		/// <param name="sync">The object used for locking during enumeration.</param>
		public SafeEnumerator(IEnumerable<T> inner, object sync)
		{
			this.sync = sync;
			// The lock is taken in the constructor, so every instance must be disposed.
			// Monitor.Exit in Dispose must run on the thread that created the enumerator.
			Monitor.Enter(sync);

			this.inner = inner.GetEnumerator();
		}

		#region IEnumerator<T> Members

		/// <summary>
		/// Releases this enumerator and the enumerator it wraps, releasing the lock.
		/// </summary>
		public void Dispose()
		{
			// The inner enumerator is disposed while the lock is still held, then the lock is
			// released.
			inner.Dispose();
			Monitor.Exit(sync);
		}

		#endregion

		#region IEnumerator Members

		/// <summary>
		/// Moves to the next item in the enumerator.
		/// </summary>
		/// <returns>True if the enumerator has not reached the enumerable's end; otherwise false.</returns>
		public bool MoveNext()
		{
			return inner.MoveNext();
		}

		/// <summary>
		/// Resets the enumerator.
		/// </summary>
		public void Reset()
		{
			inner.Reset();
		}

		/// <summary>
		/// Gets the item at the current enumerator position.
		/// </summary>
		public T Current
		{
			get { return inner.Current; }
		}

		object IEnumerator.Current
		{
			get { return this.Current; }
		}
		#endregion
	}
}
