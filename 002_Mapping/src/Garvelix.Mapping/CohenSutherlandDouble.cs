namespace Garvelix.Mapping
{
	/// <summary>
	/// Clips lines to the latitude and longitude rectangle of a region with the Cohen-Sutherland algorithm,
	/// working in double precision.
	/// </summary>
	public class CohenSutherlandDouble
	{
		/// <summary>
		/// Outcode bits. A point gets at most one of Left or Right and at most one of Bottom or
		/// Top, so a code holds at most two bits.
		/// </summary>
		private const int Left = 1;
		private const int Right = 2;
		private const int Bottom = 4;
		private const int Top = 8;

		private double west;
		private double east;
		private double south;
		private double north;

		/// <summary>
		/// Creates a clipper for the rectangle of the given region.
		/// </summary>
		public CohenSutherlandDouble(SphereRegion bounds)
		{
			this.west = bounds.LongitudeStart;
			// East is start plus span with no wrapping. Longitudes are compared as plain numbers,
			// so positions must use the same numeric range as west and east.
			this.east = bounds.LongitudeStart + bounds.LongitudeSpan;
			this.south = bounds.FurthestSouth;
			this.north = bounds.FurthestNorth;
		}

		/// <summary>
		/// Gets the outcode of a point: the edges of the rectangle that it lies beyond.
		/// </summary>
		private int GetOutCode(double longitude, double latitude)
		{
			int code = 0;
			if (longitude < this.west)
				code |= Left;
			else if (longitude > this.east)
				code |= Right;
			if (latitude < this.south)
				code |= Bottom;
			else if (latitude > this.north)
				code |= Top;
			return code;
		}

		/// <summary>
		/// Clips the line between two positions to the rectangle, moving the positions that lie outside onto its edges.
		/// </summary>
		/// <returns>True if part of the line lies inside the rectangle, false if it lies wholly outside (the positions are then left unchanged).</returns>
		public bool Clip(ref EarthPosition p1, ref EarthPosition p2)
		{
			double x1 = p1.LongitudeInDegrees, y1 = p1.LatitudeInDegrees;
			double x2 = p2.LongitudeInDegrees, y2 = p2.LatitudeInDegrees;
			int code1 = GetOutCode(x1, y1);
			int code2 = GetOutCode(x2, y2);

			while ((code1 | code2) != 0)
			{
				// Both ends lie beyond the same edge, so no part of the line can be inside.
				if ((code1 & code2) != 0)
					return false;

				// Move an end that lies outside. With the Top bit set, the other end is not above
				// north (the shared-bit test failed), so y2 - y1 is never zero; the same holds for
				// the other edges.
				int code = (code1 != 0) ? code1 : code2;
				double x, y;
				if ((code & Top) != 0)
				{
					x = x1 + (x2 - x1) * (this.north - y1) / (y2 - y1);
					y = this.north;
				}
				else if ((code & Bottom) != 0)
				{
					x = x1 + (x2 - x1) * (this.south - y1) / (y2 - y1);
					y = this.south;
				}
				else if ((code & Right) != 0)
				{
					y = y1 + (y2 - y1) * (this.east - x1) / (x2 - x1);
					x = this.east;
				}
				else
				{
					y = y1 + (y2 - y1) * (this.west - x1) / (x2 - x1);
					x = this.west;
				}

				if (code == code1)
				{
					x1 = x;
					y1 = y;
					// Recompute the code, because the moved end may still lie beyond an edge on
					// the other axis. The loop ends only when both codes are zero.
					code1 = GetOutCode(x1, y1);
				}
				else
				{
					x2 = x;
					y2 = y;
					code2 = GetOutCode(x2, y2);
				}
			}

			p1 = new EarthPosition(x1, y1);
			p2 = new EarthPosition(x2, y2);
			return true;
		}
	}
}
