#region Using Directives
using System;
using System.Globalization;

#endregion

namespace Garvelix.Mapping
{
	/// <summary>
	/// Provides functions for converting between speed over the ground, airspeed, wind,
	/// heading and track.
	/// </summary>
	public struct Velocity
	{
		/// <summary>
		/// An empty velocity record.
		/// </summary>
		public static readonly Velocity Empty;

		/// <summary>
		/// Invalid, or no velocity.
		/// </summary>
		public static readonly Velocity Invalid = new Velocity(double.NaN, double.NaN);

		/// <summary>
		/// Gets or sets the direction of the velocity expressed clockwise, in degrees,
		/// from north.
		/// </summary>
		public double Direction;

		/// <summary>
		/// Gets or sets the speed in arbitrary units.
		/// </summary>
		public double Speed;

		/// <summary>
		/// Creates a new Velocity instance with the given values.
		/// </summary>
		/// <param name="direction">The direction of the velocity</param>
		/// <param name="speed">The velocity magnitude</param>
		public Velocity(double direction, double speed)
		{
			this.Direction = direction;
			this.Speed = speed;
		}

		/// <summary>
		/// Adds two velocity vectors together. This is essentially combining wind/speed, like
		/// adding ground speed and wind vectors together.
		/// </summary>
		/// <param name="v1">A velocity.</param>
		/// <param name="v2">A velocity.</param>
		/// <returns></returns>
		public static Velocity Add(Velocity v1, Velocity v2)
		{
			// Each vector is split into components with the same cos/sin convention, so the sum is
			// right whichever axis the angle starts from. Example: 000/10 plus 090/10 gives about
			// 045/14.14.
			double ix = v1.Speed * Math.Cos(v1.Direction * (Math.PI / 180));
			double iy = v1.Speed * Math.Sin(v1.Direction * (Math.PI / 180));
			double jx = v2.Speed * Math.Cos(v2.Direction * (Math.PI / 180));
			double jy = v2.Speed * Math.Sin(v2.Direction * (Math.PI / 180));
			double kx = ix + jx;
			double ky = iy + jy;

			// Atan2 returns -180 to 180 and the result is not normalised. Example: 270/10 plus
			// 270/10 gives a direction of -90 and a speed of 20.
			double newDir = Math.Atan2(ky, kx) * (180 / Math.PI);
			double newSpeed = Math.Sqrt(Math.Pow(kx, 2) + Math.Pow(ky, 2));

			return new Velocity(newDir, newSpeed);
		}

		/// <summary>
		/// Finds an airspeed given the wind velocity, track, and groundspeed in a 
		/// flying situation (i.e. where wind adds to groundspeed).
		/// </summary>
		/// <param name="wind">A wind velocity vector</param>
		/// <param name="track">A track, in degrees.</param>
		/// <param name="groundspeed">A groundspeed.</param>
		/// <returns></returns>
		public static double FindAirspeed(Velocity wind, double track, double groundspeed)
		{
			double windMagnitude = wind.Speed;
			double windDirection = wind.Direction * (Math.PI / 180);
			double aircraftDirection = track * (Math.PI / 180);

			// This is the law of cosines with a plus sign. When track and wind direction match,
			// the result is groundspeed plus wind: 100 and 20 give 120.
			return Math.Sqrt(Math.Pow(groundspeed, 2) 
				+ Math.Pow(windMagnitude, 2) 
				+ 2 * groundspeed * windMagnitude * Math.Cos(aircraftDirection - windDirection));
		}

		/// <summary>
		/// Finds the track and groundspeed given a wind, heading, and airspeed.
		/// </summary>
		/// <param name="wind">A wind velocity vector</param>
		/// <param name="heading">A heading, in degrees.</param>
		/// <param name="tas">A true airspeed.</param>
		/// <returns></returns>
		public static Velocity FindTrackAndGroundspeed(Velocity wind, double heading, double tas)
		{
			double windMagnitude = wind.Speed;
			double windDirection = wind.Direction * (Math.PI / 180);
			double aircraftDirection = heading * (Math.PI / 180);

			// This is the law of cosines with a minus sign. When heading and wind direction match,
			// the result is the difference: tas 100 and wind 20 give 80.
			double groundspeed = Math.Sqrt(Math.Pow(windMagnitude, 2) + Math.Pow(tas, 2) 
				- 2 * windMagnitude * tas
				* Math.Cos(aircraftDirection - windDirection));
			// This is the drift angle in radians relative to the heading. The % below keeps the
			// sign of its left operand, so a negative sum gives a negative direction.
			double track = Math.Atan2(windMagnitude * Math.Sin(aircraftDirection - windDirection), 
				tas - windMagnitude * Math.Cos(aircraftDirection - windDirection));

			return new Velocity((aircraftDirection + track) 
				% (Math.PI * 2) * (180 / Math.PI), groundspeed);
		}

		/// <summary>
		/// Finds the heading and groundspeed given a wind, track, and true airspeed.
		/// </summary>
		/// <param name="wind">A wind velocity vector</param>
		/// <param name="track">A track.</param>
		/// <param name="tas">A true airspeed.</param>
		/// <returns></returns>
		public static Velocity FindHeadingAndGroundspeed(Velocity wind, double track, double tas)
		{
			double windMagnitude = wind.Speed;
			double windDirection = wind.Direction * (Math.PI / 180);
			double aircraftDirection = track * (Math.PI / 180);

			// x is the sine of the correction angle. If its magnitude is 1 or more, the crosswind
			// is at least the airspeed and no heading holds the track.
			double x = ((windMagnitude / tas) * Math.Sin(windDirection - aircraftDirection));
			if (Math.Abs(x) >= 1)
				return Invalid;
			// mod keeps the heading within 0 to 2π, even when the correction angle is negative.
			double heading = mod(aircraftDirection + Math.Asin(x), Math.PI * 2);
			double groundspeed = tas * Math.Sqrt(1 - Math.Pow(x, 2)) - (windMagnitude * Math.Cos(windDirection - aircraftDirection));

			return new Velocity(heading * (180 / Math.PI), groundspeed);
		}

		/// <summary>
		/// Implements repetative modulo. The given y and x are modulo'ed, just as with (y % x), except
		/// it is assured to be non-negative. Thus, the result is always in the range of 0 to |x|.
		/// 
		/// Note that this function is required because the CLR simple modulus operator does not
		/// give the correct result when dealing with negative numbers.
		/// </summary>
		/// <param name="y">Useful for finding negative degrees given as positive values.</param>
		/// <param name="x">The modulus, or divisor.</param>
		/// <returns>A value between 0 and x.</returns>
		private static double mod(double y, double x)
		{
			// Floor rounds toward negative infinity, so the result takes the sign of x. Example:
			// mod(-30, 360) = 330, where -30 % 360 gives -30.
			return y - Math.Floor(y / x) * x;
		}

		/// <summary>
		/// Finds the ground velocity of self given a wind velocity.
		/// </summary>
		/// <param name="wind">A wind velocity vector</param>
		/// <returns>The adjusted velocity.</returns>
		public Velocity AdjustForWind(Velocity wind)
		{
			// Convert the wind angle to one relative to self, so a negative number means to the left, and a positive number means to the right.
			double windAngle = wind.Direction - this.Direction;
			// Only the upper side is folded. A value below -180 is left as is, but Sin and Cos are
			// periodic, so drift and speed come out the same.
			if (windAngle > 180) // Normalise windAngle to be no more than 180 degrees.
				windAngle = windAngle - 360;

			// Convert the relative angle to radians.
			windAngle *= (Math.PI / 180);
			// Calculate the drift at degrees relative to our current direction
			double drift = System.Math.Asin(wind.Speed * System.Math.Sin(windAngle) / this.Speed) * (180 / Math.PI);
			// Add this to our current direction for our new direction.
			double newDirection = (this.Direction + drift) % 360;
			// % keeps the sign of the dividend, so a negative direction is brought back into 0 to
			// 360 here.
			if (newDirection < 0)
				newDirection += 360;
			// Groundspeed will change, because the wind either helps us or hinders us.
			double newSpeed = this.Speed - (System.Math.Cos(windAngle) * wind.Speed);

			return new Velocity(newDirection, newSpeed);
		}

		/// <summary>
		/// Takes a raw wind velocity specified as ddd/nn where ddd is the direction and nn is the speed.
		/// Note that the speed is specified using the units of the source data.
		/// </summary>
		/// <param name="velocityGroup">The raw velocity group as specified in the METAR.</param>
		/// <returns></returns>
		public static Velocity Parse(string velocityGroup)
		{
			if (velocityGroup == null)
				throw new ArgumentNullException("velocityGroup");

			// The split is on the first slash only. Example: "270/15" gives 270 and 15. An empty
			// side, or any further slash, makes double.Parse throw.
			int index = velocityGroup.IndexOf("/");

			if (index == -1)
				throw new ArgumentException("No forward slash was found in the velocity group.", "velocityGroup");

			// Invariant culture means '.' is always the decimal separator, whatever the thread
			// locale.
			double dir = double.Parse(velocityGroup.Substring(0, index), 
				System.Globalization.CultureInfo.InvariantCulture);
			double speed = double.Parse(velocityGroup.Substring(index + 1), 
				System.Globalization.CultureInfo.InvariantCulture);

			return new Velocity(dir, speed);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		public override int GetHashCode()
		{
			return Direction.GetHashCode() ^ Speed.GetHashCode();
		}

		/// <summary>
		/// Gets a value indicating whether this object equals another one.
		/// </summary>
		/// <param name="obj">An object to test.</param>
		public override bool Equals(object obj)
		{
			// Any other type falls through to ValueType.Equals, which returns false for a
			// different type.
			if (obj is Velocity)
				return (Velocity) obj == this;

			return base.Equals(obj);
		}

		/// <summary>
		/// Tests the given velocity objects for equality.
		/// </summary>
		/// <param name="left">A left-hand-side velocity instance.</param>
		/// <param name="right">A right-hand-side velocity instance.</param>
		public static bool operator==(Velocity left, Velocity right)
		{
			// NaN never equals itself, so the all-NaN case is tested explicitly and Invalid ==
			// Invalid holds. A value with only one NaN field equals nothing, not even itself.
			if (double.IsNaN(left.Direction) && double.IsNaN(left.Speed))
				return double.IsNaN(right.Direction) && double.IsNaN(right.Speed);
			return left.Direction == right.Direction && left.Speed == right.Speed;
		}

		/// <summary>
		/// Tests the given velocity objects for inequality.
		/// </summary>
		/// <param name="left">A left-hand-side velocity instance.</param>
		/// <param name="right">A right-hand-side velocity instance.</param>
		public static bool operator !=(Velocity left, Velocity right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Returns the debugging string representation of this velocity.
		/// </summary>
		public override string ToString()
		{
			// The "00" format rounds speed to a whole number and pads it to two digits. Example:
			// 12.6 prints as 13.
			return string.Format("{0:000}/{1:00}", 
				BearingUtilities.Normalize(Direction), 
				Speed);
		}
	}
} 
