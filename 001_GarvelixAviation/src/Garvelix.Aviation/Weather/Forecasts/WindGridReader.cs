/*
 * Reads the wind velocity at a position from a RawDataGrid that has wind direction and wind speed
 * channels, and decodes the bytes with WindGridInterpreter. The constructor resolves both channel
 * offsets once. GetWind then either reads the single grid point, or fetches the four surrounding
 * points of both channels and blends them, first along longitude on the bottom and top rows and
 * then between those rows. Missing samples become Velocity.Invalid, and where one side of a blend
 * is invalid the valid neighbour is used for both sides.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public class WindGridReader
	{
		RawDataGrid grid;

		int directionOffset;
		int speedOffset;

		public WindGridReader(RawDataGrid grid)
		{
			this.grid = grid;

			directionOffset = grid.GetChannelOffset((byte)WeatherChannelType.WindDirection);
			speedOffset = grid.GetChannelOffset((byte)WeatherChannelType.WindSpeed);
		}

		public Velocity GetWind(EarthPosition position, bool interpolateSpatially)
		{
			// An offset is -1 when the grid lacks that channel, and then no wind can be read.
			if (directionOffset == -1 || speedOffset == -1) return Velocity.Invalid;

			int directionTopLeft;
			int directionTopRight;
			int directionBottomLeft;
			int directionBottomRight;

			int speedTopLeft;
			int speedTopRight;
			int speedBottomLeft;
			int speedBottomRight;

			if (interpolateSpatially)
			{
				double percentLeftRight;
				double percentAboveBelow;

				if (!grid.GetInterpolationValues(position, directionOffset, out directionTopLeft, out directionBottomLeft, out directionTopRight, out directionBottomRight, out percentLeftRight, out percentAboveBelow)) return Velocity.Invalid;
				// Both calls use the same position, so this call writes the same fractions as the
				// first one.
				if (!grid.GetInterpolationValues(position, speedOffset, out speedTopLeft, out speedBottomLeft, out speedTopRight, out speedBottomRight, out percentLeftRight, out percentAboveBelow)) return Velocity.Invalid;

				Velocity v00 = GetVelocityFromRaw(directionBottomLeft, speedBottomLeft);
				Velocity v10 = GetVelocityFromRaw(directionBottomRight, speedBottomRight);
				if (v10 == Velocity.Invalid) v10 = v00;

				Velocity bottom = InterpolateWinds(v00, v10, percentLeftRight);

				Velocity v01 = GetVelocityFromRaw(directionTopLeft, speedTopLeft);
				Velocity v11 = GetVelocityFromRaw(directionTopRight, speedTopRight);
				if (v11 == Velocity.Invalid) v11 = v01;

				Velocity top = InterpolateWinds(v01, v11, percentLeftRight);

				return InterpolateWinds(bottom, top, percentAboveBelow);
			}
			else
			{
				int directionValue = grid.GetValue(position, directionOffset);
				int speedValue = grid.GetValue(position, speedOffset);

				return GetVelocityFromRaw(directionValue, speedValue);
			}
		}


		public static Velocity GetVelocityFromRaw(int directionRaw, int speedRaw)
		{
			// Int32.MinValue is the out-of-grid marker from RawDataGrid.GetValue; any other value
			// is treated as a stored byte.
			if (directionRaw == Int32.MinValue || speedRaw == Int32.MinValue) return Velocity.Invalid;

			float direction = WindGridInterpreter.ConvertDirectionFromByte((byte)directionRaw);
			float speed = WindGridInterpreter.ConvertSpeedFromByte((byte)speedRaw);

			if (Single.IsNaN(direction) || Single.IsNaN(speed)) return Velocity.Invalid;

			return new Velocity(direction, speed);
		}

		public static Velocity InterpolateWinds(Velocity wind1, Velocity wind2, double percentage)
		{
			if (wind1 == Velocity.Invalid && wind2 == Velocity.Invalid) return Velocity.Invalid;

			// If either one of the two winds to interpolate is invalid, we use the other one for both values.
			if (wind1 == Velocity.Invalid) wind1 = wind2;
			else if (wind2 == Velocity.Invalid) wind2 = wind1;

			double dirDifference = BearingUtilities.GetDifference(wind1.Direction, wind2.Direction);
			double direction = wind1.Direction + dirDifference * percentage;
			// Direction moves away from wind1 by the given fraction of the bearing difference, and
			// speed is blended linearly: speeds of 10 and 20 at 0.25 give 12.5.
			double speed = wind1.Speed + (wind2.Speed - wind1.Speed) * percentage;

			return new Velocity(direction, speed);
		}
	}
}
