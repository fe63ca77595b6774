using System.Collections.Generic;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Keeps arrays that were returned after use, so that a loader can rent them again instead of allocating new ones.
    /// </summary>
    /// <remarks>
    /// A rented array has exactly the length asked for: callers such as the line complexity reduction require that
    /// the array is no longer than the data it holds. An array is never rented twice before it has been returned.
    /// </remarks>
    /// <typeparam name="T">The type of the array elements.</typeparam>
    public class ArrayCache<T>
    {
        /// <summary>
        /// At most this many arrays are kept; Return drops the oldest beyond it.
        /// </summary>
        private const int MAXIMUMCACHEDARRAYS = 16;

        private readonly List<T[]> arrays;

        public ArrayCache()
        {
            arrays = new List<T[]>();
        }

        /// <summary>
        /// Returns an array of the given length, taken from the cache if one is held or newly created otherwise.
        /// </summary>
        public T[] Rent(int length)
        {
            // Searches newest first, so the most recently returned array of that length is reused.
            for (int i = arrays.Count - 1; i >= 0; i--)
            {
                if (arrays[i].Length == length)
                {
                    T[] array = arrays[i];
                    arrays.RemoveAt(i);
                    return array;
                }
            }

            return new T[length];
        }

        /// <summary>
        /// Gives a rented array back to the cache. The oldest cached array is dropped when the cache is full.
        /// </summary>
        public void Return(T[] array)
        {
            // The array is not checked for length or for being already held.
            if (arrays.Count == MAXIMUMCACHEDARRAYS)
            {
                arrays.RemoveAt(0);
            }

            arrays.Add(array);
        }
    }
}
