/*
 * Presents a contiguous run of another read-only list as a list of its own, without copying it:
 * item i of the view is item start + i of the base list. Count is the stored length, and the
 * nested enumerator steps through indexes 0 to length - 1 by calling the indexer. Each read
 * therefore sees whatever the base list holds at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
	// This is used by MappedEntityPackage to divide a single MappedEntityPackage into 
	// smaller packages, along the map layers described by the Entity objects
	// contained within MappedEntityPackage.
	internal class SubsetCollection<T> : IReadOnlyList<T>
	{
		private IReadOnlyList<T> baseList;
		private int start;
		private int length;

		public SubsetCollection(IReadOnlyList<T> baseList, int start, int length)
		{
			this.baseList = baseList;
			this.start = start;
			this.length = length;
		}

		#region IList<T> Members

		public T this[int index]
		{
			get
			{
				try
				{
					// With start 3 and length 2, for example, index 1 reads base item 4.
					return baseList[start + index];
				}
				catch (IndexOutOfRangeException e)
				{
					// If the base list is empty, the original exception is rethrown. Otherwise it
					// is wrapped, with the element type named in the message.
					if (baseList.Count == 0)
						throw;
					throw new Exception("Problem indexing object of type " + typeof(T), e);
				}
			}
		}

		#endregion

		#region ICollection<T> Members

		public int Count
		{
			get { return length; }
		}

		#endregion

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return new SubsetEnumerator<T>(this);
		}

		#endregion


		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new SubsetEnumerator<T>(this);
		}

		#endregion

		class SubsetEnumerator<J> : IEnumerator<J>
		{
			SubsetCollection<J> collection;
			/// <summary>
			/// Starts before the first item, so the first MoveNext lands on index 0.
			/// </summary>
			int current = -1;
			public SubsetEnumerator(SubsetCollection<J> collection)
			{
				this.collection = collection;
			}

			#region IEnumerator<T> Members

			public J Current
			{
				get
				{
					return collection[current];
				}
			}

			#endregion

			#region IEnumerator Members

			object IEnumerator.Current
			{
				get { return collection[current]; }
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
			}

			#endregion

			#region IEnumerator Members

			public bool MoveNext()
			{
				current++;
				// After the last item, current equals length and this returns false.
				return current < collection.length;
			}

			public void Reset()
			{
				current = -1;
			}

			#endregion
		}
	}
}
