using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Calculates the magnetic declination (variation) from a World Magnetic Model coefficient file (NOAA .COF layout).
	/// </summary>
	public class MagneticDeclination
	{
		const double WGS84A = 6378.137;
		const double WGS84F = 1 / 298.257223563;
		/// <summary>
		/// The reference radius in kilometres. The field terms scale as (REFERENCERADIUS / r)^(n +
		/// 2).
		/// </summary>
		const double REFERENCERADIUS = 6371.2;
		/// <summary>
		/// 1 ft = 0.3048 m = 0.0003048 km.
		/// </summary>
		const double FEETTOKILOMETRES = 0.0003048;

		private readonly double epoch;
		private readonly int maximumDegree;
		private readonly double[,] g, h, dg, dh;

		/// <summary>
		/// Creates a calculator from a coefficient stream: a header line starting with the model epoch, then lines of
		/// n, m, g, h, dg and dh (nT and nT/year), ended by a line of 9s. With a null stream no data is available
		/// and <see cref="CalculateDeclination"/> returns NaN.
		/// </summary>
		public MagneticDeclination(Stream coefficients)
		{
			if (coefficients == null)
				return;

			List<MagneticDeclinationModelData> lines = new List<MagneticDeclinationModelData>();
			using (StreamReader reader = new StreamReader(coefficients))
			{
				string line = reader.ReadLine();
				// The epoch is the first whitespace-separated token of the header. An empty stream
				// makes line null, and this line then throws.
				epoch = double.Parse(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[0], CultureInfo.InvariantCulture);
				int lineNumber = 1;
				// Reading stops at the end of the stream or at a line starting with "9999". Lines
				// with fewer than six fields are skipped.
				while ((line = reader.ReadLine()) != null && !line.StartsWith("9999", StringComparison.Ordinal))
				{
					lineNumber++;
					string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					if (fields.Length < 6)
						continue;
					MagneticDeclinationModelData data = new MagneticDeclinationModelData();
					data.Degree = int.Parse(fields[0], CultureInfo.InvariantCulture);
					data.Order = int.Parse(fields[1], CultureInfo.InvariantCulture);
					data.G = float.Parse(fields[2], CultureInfo.InvariantCulture);
					data.H = float.Parse(fields[3], CultureInfo.InvariantCulture);
					data.DG = float.Parse(fields[4], CultureInfo.InvariantCulture);
					data.DH = float.Parse(fields[5], CultureInfo.InvariantCulture);
					data.Irat = fields.Length > 6 ? fields[6] : null;
					data.LineNumber = lineNumber;
					lines.Add(data);
					// The arrays are sized from the highest degree seen. An order m above that
					// degree would index outside them.
					maximumDegree = Math.Max(maximumDegree, data.Degree);
				}
			}

			// With no data lines, maximumDegree stays 0. The sums are then empty and the result is
			// atan2(0, 0) = 0, flagged VeryWeakForce unless at a pole.
			g = new double[maximumDegree + 1, maximumDegree + 1];
			h = new double[maximumDegree + 1, maximumDegree + 1];
			dg = new double[maximumDegree + 1, maximumDegree + 1];
			dh = new double[maximumDegree + 1, maximumDegree + 1];
			foreach (MagneticDeclinationModelData data in lines)
			{
				g[data.Degree, data.Order] = data.G;
				h[data.Degree, data.Order] = data.H;
				dg[data.Degree, data.Order] = data.DG;
				dh[data.Degree, data.Order] = data.DH;
			}
		}

		/// <summary>
		/// Calculates the magnetic declination in degrees, east positive, or NaN if no model data is available.
		/// </summary>
		/// <param name="date">The date, whose secular variation from the model epoch is applied.</param>
		/// <param name="latitude">The geodetic (WGS84) latitude in degrees.</param>
		/// <param name="longitude">The longitude in degrees.</param>
		/// <param name="altitude">The altitude above the ellipsoid in feet.</param>
		/// <param name="warning">Set where the horizontal field is too weak for a compass to be relied on
		/// (WMM caution zone below 6000 nT, blackout zone below 2000 nT), or at a geographic pole.</param>
		public float CalculateDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
		{
			warning = MagneticDeclinationWarning.None;
			if (g == null)
				return float.NaN;

			// Decimal years since the model epoch. Example: 1 July 2025 is day 182, so 2025 +
			// 181/365 ≈ 2025.496, and with epoch 2025.0 this gives years ≈ 0.496. Dates before the
			// epoch give negative values.
			double years = date.Year + (date.DayOfYear - 1 + date.TimeOfDay.TotalDays) / (DateTime.IsLeapYear(date.Year) ? 366.0 : 365.0) - epoch;

			// Geodetic to geocentric spherical coordinates on the WGS84 ellipsoid.
			double lat = latitude * Math.PI / 180, lon = longitude * Math.PI / 180;
			double heightKm = altitude * FEETTOKILOMETRES;
			double e2 = WGS84F * (2 - WGS84F);
			// The prime-vertical radius of curvature at the geodetic latitude, in km.
			double rc = WGS84A / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
			double p = (rc + heightKm) * Math.Cos(lat);
			double z = (rc * (1 - e2) + heightKm) * Math.Sin(lat);
			double r = Math.Sqrt(p * p + z * z);
			double geocentricLat = Math.Asin(z / r);
			double sinLat = Math.Sin(geocentricLat), cosLat = Math.Cos(geocentricLat);

			// Schmidt semi-normalised associated Legendre functions of sin(latitude) and their latitude derivatives.
			int N = maximumDegree;
			double[,] P = new double[N + 1, N + 1], dP = new double[N + 1, N + 1];
			P[0, 0] = 1;
			for (int n = 1; n <= N; n++)
			{
				// For n = 1 the factor is 1. Above that, each diagonal term comes from the
				// previous one by sqrt((2n - 1) / 2n).
				double f = n == 1 ? 1 : Math.Sqrt((2.0 * n - 1) / (2.0 * n));
				P[n, n] = f * cosLat * P[n - 1, n - 1];
				dP[n, n] = f * (cosLat * dP[n - 1, n - 1] - sinLat * P[n - 1, n - 1]);
				for (int m = 0; m < n; m++)
				{
					double a = Math.Sqrt((double)(n * n - m * m));
					double b = Math.Sqrt((double)((n - 1) * (n - 1) - m * m));
					// For n = 1 the n - 2 term does not exist and counts as 0.
					double p2 = n > 1 ? P[n - 2, m] : 0, dp2 = n > 1 ? dP[n - 2, m] : 0;
					P[n, m] = ((2 * n - 1) * sinLat * P[n - 1, m] - b * p2) / a;
					dP[n, m] = ((2 * n - 1) * (sinLat * dP[n - 1, m] + cosLat * P[n - 1, m]) - b * dp2) / a;
				}
			}

			// Field components in the geocentric frame (north, east, down).
			double xPrime = 0, yPrime = 0, zPrime = 0;
			for (int n = 1; n <= N; n++)
			{
				double ratio = Math.Pow(REFERENCERADIUS / r, n + 2);
				for (int m = 0; m <= n; m++)
				{
					double gnm = g[n, m] + years * dg[n, m];
					double hnm = h[n, m] + years * dh[n, m];
					double cos = Math.Cos(m * lon), sin = Math.Sin(m * lon);
					xPrime -= ratio * (gnm * cos + hnm * sin) * dP[n, m];
					yPrime += ratio * m * (gnm * sin - hnm * cos) * P[n, m];
					zPrime -= ratio * (n + 1) * (gnm * cos + hnm * sin) * P[n, m];
				}
			}
			// cosLat tends to zero near the poles, which is why a latitude of magnitude 90 or more
			// is flagged as Pole below.
			yPrime /= cosLat;

			// Rotate into the geodetic frame.
			double psi = geocentricLat - lat;
			double x = xPrime * Math.Cos(psi) - zPrime * Math.Sin(psi);
			double y = yPrime;

			double horizontal = Math.Sqrt(x * x + y * y);
			// The pole check comes first, so it overrides the field-strength warnings. The
			// thresholds are in nT.
			if (Math.Abs(latitude) >= 90)
				warning = MagneticDeclinationWarning.Pole;
			else if (horizontal < 2000)
				warning = MagneticDeclinationWarning.VeryWeakForce;
			else if (horizontal < 6000)
				warning = MagneticDeclinationWarning.WeakForce;

			// atan2(east, north) gives east-positive degrees in the range -180 to 180.
			return (float)(Math.Atan2(y, x) * 180 / Math.PI);
		}
	}
}
