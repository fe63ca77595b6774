/*
 * Converts ellipsoid altitudes to heights above the geoid using a grid file of 16-bit big-endian
 * values: 721 rows running south from latitude 90 and 1440 longitude columns, both in
 * quarter-degree steps. Each value read is cached by its byte offset, and the file stays open
 * until Dispose closes it.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Net;

namespace Garvelix.Aviation
{
	public class GeoidLookupTable : IDisposable
	{
		private const int LATRECORDS = 721;
		private const int LONRECORDS = 1440;

		private string dataFile;
		FileStream stream;
		Dictionary<int, float> cache;

		public GeoidLookupTable(string dataFile)
		{
			this.dataFile = dataFile;
			this.cache = new Dictionary<int, float>();
			this.stream = new FileStream(dataFile, FileMode.Open, FileAccess.Read);
		}

		public float CorrectEllipsoidAltitude(double longitude, double latitude, float ellipsoidAltitude)
		{
			if (Single.IsNaN(ellipsoidAltitude))
				return ellipsoidAltitude;
			float geoidAltitude = GetGeoidHeight(longitude, latitude);
			return ellipsoidAltitude - geoidAltitude;
		}

		public float GetGeoidHeight(double longitude, double latitude)
		{
			// Example: latitude 45.1 and longitude -10 give row round(179.6)=180 and column
			// -40+1440=1400, so the offset is 180*2880+1400*2=521200. Math.Round rounds midpoints
			// to the even neighbour.
			int latRecord = (int)Math.Round((90d - latitude) * 4d);
			int lonRecord = (int)Math.Round(longitude * 4d);
			if (lonRecord < 0)
				lonRecord += LONRECORDS;

			int byteIndex = latRecord * LONRECORDS * 2 + lonRecord * 2; // Offset in file in bytes

			float cached;
			if (cache.TryGetValue(byteIndex, out cached))
				return cached;

			stream.Seek(byteIndex, SeekOrigin.Begin);
			byte[] rawResult = new byte[2];
			stream.ReadExactly(rawResult, 0, rawResult.Length);

			// HostToNetworkOrder reverses the bytes on little-endian hosts, so the file is read as
			// big-endian. The value is divided by 100, then multiplied by 3.28084 to convert
			// metres to feet.
			float result = IPAddress.HostToNetworkOrder(BitConverter.ToInt16(rawResult, 0)) / 100f;
			result = result * 3.28084f;

			cache[byteIndex] = result;
			return result;
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (this.stream != null)
				this.stream.Close();
		}

		#endregion
	}
}
