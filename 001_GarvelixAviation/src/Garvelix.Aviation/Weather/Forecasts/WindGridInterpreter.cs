/*
 * Packs wind direction and speed into single grid bytes and unpacks them, with 0xFF reserved in
 * both channels for a missing (NaN) value.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public static class WindGridInterpreter
	{
		public static byte ConvertDirectionToByte(float direction)
		{
			if (Single.IsNaN(direction)) return 0xFF;

			direction = (float)BearingUtilities.Normalize(direction);

			// Degrees are scaled onto 0 to 254 so that 0xFF stays free: 90 gives 63.5, Math.Round
			// takes that to 64, and decoding 64 gives about 90.7.
			return (byte)Math.Round(direction / 360f * 254f);
		}

		public static float ConvertDirectionFromByte(byte direction)
		{
			if (direction == 0xFF) return Single.NaN;

			return (float)direction / 254f * 360f;
		}


		public static byte ConvertSpeedToByte(float speed)
		{
			if (Single.IsNaN(speed)) return 0xFF;
			// Speeds above 120 are stored as 120.
			if (speed > 120f) return 120;

			return (byte)Math.Round(speed);
		}

		public static float ConvertSpeedFromByte(byte speed)
		{
			if (speed == 0xFF) return Single.NaN;
			if (speed == 120) return 120f;

			return speed;
		}
	}
}
