/*
 * Keeps reusable buffers for chart loading: a byte cache used to read raw float blocks from a
 * stream, a position cache, and a bit array that is kept on the instance and reused by every line
 * simplification call.
 */
using Garvelix.Mapping;
using System;
using System.Collections;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Caches array allocations between loads.
    /// </summary>
    public class ChartLoadingEnvironment
    {
        private BitArray bitArrayCache;

        public ChartLoadingEnvironment()
        {
            ByteArrayCache = new ArrayCache<byte>();
            PositionArrayCache = new ArrayCache<EarthPosition>();
        }

        public ArrayCache<byte> ByteArrayCache { get; private set; }
        public ArrayCache<EarthPosition> PositionArrayCache { get; private set; }

        public ReadOnlySpan<float> ReadFloatsFromStream(System.IO.Stream stream, int count)
        {
            var buffer = ByteArrayCache.Rent(count * 4);
            stream.ReadExactly(buffer, 0, count * 4);

            // The cast reinterprets the bytes as floats in the machine's byte order. ToArray
            // copies them out so the rented buffer can be returned before the result is used.
            var floats = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, float>(buffer.AsSpan(0, count * 4)).ToArray();

            ByteArrayCache.Return(buffer);
            return floats;
        }

        public EarthPosition[] ReduceLineComplexity(EarthPosition[] points, int firstPoint, int lastPoint, float lineComplexityThreshold)
        {
            int len = (lastPoint - firstPoint) + 1;
            // The bit array grows only when it is too small, so a 100-point call after a 500-point
            // call reuses the 500-bit array.
            if (bitArrayCache == null || bitArrayCache.Length < len)
            {
                bitArrayCache = new BitArray(len);
            }

            return GeometryUtilities.ReduceLineComplexity(points, firstPoint, lastPoint, bitArrayCache, lineComplexityThreshold);
        }
    }
}
