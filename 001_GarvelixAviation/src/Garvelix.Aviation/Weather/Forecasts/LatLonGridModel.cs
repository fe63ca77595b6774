using System;

namespace Garvelix.Aviation.Weather.Forecasts
{
	/// <summary>
	/// Describes a regular latitude/longitude grid of points. The points are stored row by row, from the
	/// southernmost row to the northernmost, each row from west to east.
	/// </summary>
	public class LatLonGridModel
	{
		double firstPointLongitude;
		double firstPointLatitude;
		int longitudePointCount;
		int latitudePointCount;
		double longitudeIncrement;
		double latitudeIncrement;


		public LatLonGridModel(double firstPointLongitude, double firstPointLatitude, int longitudePointCount, int latitudePointCount, double longitudeIncrement, double latitudeIncrement)
		{
			this.firstPointLongitude = firstPointLongitude;
			this.firstPointLatitude = firstPointLatitude;
			this.longitudePointCount = longitudePointCount;
			this.latitudePointCount = latitudePointCount;
			this.longitudeIncrement = longitudeIncrement;
			this.latitudeIncrement = latitudeIncrement;
		}


		/// <summary>
		/// Gets the index of the grid point nearest to the specified position, or int.MinValue when the position is outside the grid.
		/// </summary>
		public int GetGridIndex(double longitude, double latitude)
		{
			int column = (int)Math.Round((longitude - firstPointLongitude) / longitudeIncrement);
			int row = (int)Math.Round((latitude - firstPointLatitude) / latitudeIncrement);

			if (column < 0 || column >= longitudePointCount || row < 0 || row >= latitudePointCount) return int.MinValue;

			return row * longitudePointCount + column;
		}

		/// <summary>
		/// Gets the grid points surrounding the specified position, for bilinear interpolation.
		/// </summary>
		/// <param name="bottomIndex">The index of the point south-west of the position.</param>
		/// <param name="topIndex">The index of the point north-west of the position (the same row as bottomIndex when the position lies on a row).</param>
		/// <param name="percentageLeftRight">The fraction of the way from the western to the eastern points (0 when the position lies on a column).</param>
		/// <param name="percentageBottomTop">The fraction of the way from the southern to the northern points.</param>
		/// <returns>false when the position is outside the grid.</returns>
		public bool GetInterpolationGridIndices(double longitude, double latitude, out int bottomIndex, out int topIndex, out double percentageLeftRight, out double percentageBottomTop)
		{
			bottomIndex = int.MinValue;
			topIndex = int.MinValue;
			percentageLeftRight = 0.0;
			percentageBottomTop = 0.0;

			double x = (longitude - firstPointLongitude) / longitudeIncrement;
			double y = (latitude - firstPointLatitude) / latitudeIncrement;

			if (x < 0.0 || y < 0.0 || x > longitudePointCount - 1 || y > latitudePointCount - 1) return false;

			int column = (int)x;
			int row = (int)y;
			percentageLeftRight = x - column;
			percentageBottomTop = y - row;

			bottomIndex = row * longitudePointCount + column;
			topIndex = percentageBottomTop == 0.0 ? bottomIndex : bottomIndex + longitudePointCount;

			return true;
		}


		public double FirstPointLongitude { get { return firstPointLongitude; } }
		public double FirstPointLatitude { get { return firstPointLatitude; } }
		public int LongitudePointCount { get { return longitudePointCount; } }
		public int LatitudePointCount { get { return latitudePointCount; } }
		public double LongitudeIncrement { get { return longitudeIncrement; } }
		public double LatitudeIncrement { get { return latitudeIncrement; } }
	}
}
