/*
 * Holds a rectangular latitude/longitude grid of byte samples with one or more channels per point,
 * and reads and writes it in a binary record. The record has an eight-byte header (a fixed tag and
 * the total length), then the grid geometry, the channel list and the raw samples. Samples are
 * stored point after point, and each point holds one byte per channel in the order of the channel
 * list, so a sample sits at pointIndex * channels.Length + channelOffset. Callers look up a
 * channel's offset once with GetChannelOffset and pass it to GetValue or GetInterpolationValues,
 * which get point indices from the LatLonGridModel. CreateSubGrid copies an aligned rectangle into
 * a new grid that has the same channels.
 */
using System;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public class RawDataGrid
	{
		/// <summary>
		/// Fixed tag that ToBytes writes first and Deserialize compares, so a stream in another
		/// format is rejected.
		/// </summary>
		const int identifier = 0x111D4F26;
		
		LatLonGridModel gridModel;

		/// <summary>
		/// Channel identifiers in storage order; the position of an identifier in this array is its
		/// byte offset within each point's samples.
		/// </summary>
		byte[] channels;

		/// <summary>
		/// Sized in the constructor to points times channels; Deserialize fills it straight from
		/// the stream.
		/// </summary>
		public byte[] Data;

		public RawDataGrid(double firstPointLongitude, double firstPointLatitude, int longitudePointCount, int latitudePointCount, double longitudeIncrement, double latitudeIncrement, byte[] channels)
		{
			// At least one channel is required, so each point takes at least one byte and the
			// stride arithmetic never multiplies by zero.
			if (channels == null || channels.Length == 0) throw new ArgumentException("channels");

			gridModel = new LatLonGridModel(firstPointLongitude, firstPointLatitude, longitudePointCount, latitudePointCount, longitudeIncrement, latitudeIncrement);

			this.channels = channels;

			Data = new byte[longitudePointCount * latitudePointCount * channels.Length];
		}


		/// <summary>
		/// Linear search that returns the position of the first matching identifier, or -1 when the
		/// grid does not carry that channel.
		/// </summary>
		public int GetChannelOffset(byte channelIdentifier)
		{
			for (int i = 0; i < channels.Length; i++)
			{
				if (channels[i] == channelIdentifier) return i;
			}

			return -1;
		}


		public static RawDataGrid Deserialize(Stream stream)
		{
			const long headerLength = 8;

			if (stream.Length < headerLength) throw new ArgumentException();

			BinaryReader reader = new BinaryReader(stream);
			// The tag must match before any other field is trusted.
			if (reader.ReadInt32() != identifier) throw new ArgumentException();

			int expectedTotalLength = reader.ReadInt32();
			// Position is 8 here, so the right side is the declared total length measured from the
			// start of the record; a stream shorter than that is rejected before the geometry is
			// read.
			if (stream.Length < stream.Position - headerLength + expectedTotalLength) throw new ArgumentException();

			double firstPointLongitude = reader.ReadDouble();
			double firstPointLatitude = reader.ReadDouble();
			int longitudePointCount = reader.ReadInt32();
			int latitudePointCount = reader.ReadInt32();
			double longitudeIncrement = reader.ReadDouble();
			double latitudeIncrement = reader.ReadDouble();

			byte[] channels = new byte[reader.ReadByte()];
			for (int i = 0; i < channels.Length; i++) channels[i] = reader.ReadByte();

			if (longitudePointCount < 0 || latitudePointCount < 0) throw new ArgumentException();

			long availableLength = Math.Min(stream.Length - stream.Position, int.MaxValue);
			// Points times channels must fit in the bytes left, capped at int.MaxValue; widening
			// to long and dividing instead of multiplying keep the test from overflowing. Example:
			// 10 by 20 points with 2 channels need 400 bytes, so with 300 left, 200 > 150 throws.
			// An empty channel list skips this test and is then rejected by the constructor.
			if (channels.Length > 0 && (long)longitudePointCount * latitudePointCount > availableLength / channels.Length) throw new ArgumentException();

			RawDataGrid grid = new RawDataGrid(firstPointLongitude, firstPointLatitude, longitudePointCount, latitudePointCount, longitudeIncrement, latitudeIncrement, channels);

			// ReadExactly throws if the stream ends before the whole sample block has been read.
			stream.ReadExactly(grid.Data, 0, grid.Data.Length);

			return grid;
		}

		public void Serialize(Stream stream)
		{
			byte[] data = ToBytes();

			stream.Write(data, 0, data.Length);
		}

		byte[] ToBytes()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream);

				writer.Write(identifier);
				writer.Write(new byte[4]); // Space for the length to be written there later.

				writer.Write(gridModel.FirstPointLongitude);
				writer.Write(gridModel.FirstPointLatitude);
				writer.Write(gridModel.LongitudePointCount);
				writer.Write(gridModel.LatitudePointCount);
				writer.Write(gridModel.LongitudeIncrement);
				writer.Write(gridModel.LatitudeIncrement);
				// Only one byte is written for the channel count, which matches the single byte
				// that Deserialize reads.
				writer.Write((byte)channels.Length);
				for (int i = 0; i < channels.Length; i++) writer.Write(channels[i]);

				writer.Write(Data);


				// Once the full record is written, the four-byte placeholder is overwritten with
				// the stream length, which is the size of the whole record including the header.
				stream.Seek(4, SeekOrigin.Begin);
				writer.Write((Int32)stream.Length);


				return stream.ToArray();
			}
		}


		public RawDataGrid CreateSubGrid(SphereRegion region)
		{
			// The region's south-west corner must lie on a source grid point, within 0.001 of a
			// multiple of each increment, or the copied rows would not line up.
			if (Math.Abs((region.LongitudeStart - gridModel.FirstPointLongitude) % gridModel.LongitudeIncrement) > 0.001) throw new InvalidOperationException();
			if (Math.Abs((region.FurthestSouth - gridModel.FirstPointLatitude) % gridModel.LatitudeIncrement) > 0.001) throw new InvalidOperationException();

			// Counts are floored: with an increment of 0.5 and a span of 3.2 the result has 6
			// columns.
			int resultLongitudeCount = (int)Math.Floor(region.LongitudeSpan / gridModel.LongitudeIncrement);
			int resultLatitudeCount = (int)Math.Floor(region.LatitudeSpan / gridModel.LatitudeIncrement);

			RawDataGrid result = new RawDataGrid(region.LongitudeStart, region.FurthestSouth, resultLongitudeCount, resultLatitudeCount, gridModel.LongitudeIncrement, gridModel.LatitudeIncrement, channels);

			int initialOffsetInSource = (int)((region.LongitudeStart - gridModel.FirstPointLongitude) / gridModel.LongitudeIncrement);

			// Row of the region's southern edge times the source row stride, plus the column
			// offset. Example: a source 100 points wide with 2 channels and a region starting at
			// row 3, column 4 gives 3 * 200 + 4 * 2 = 608.
			int sourceOffset = (int)((region.FurthestSouth - gridModel.FirstPointLatitude) / gridModel.LatitudeIncrement) * gridModel.LongitudePointCount * channels.Length + initialOffsetInSource * channels.Length;
			int resultOffset = 0;

			for (int line = 0; line < resultLatitudeCount; line++)
			{
				// Each row is a contiguous run of resultLongitudeCount points with all their
				// channels; the source then moves on by a full source row and the result by a
				// result row.
				Array.Copy(Data, sourceOffset, result.Data, resultOffset, resultLongitudeCount * channels.Length);

				// Go to next line.
				sourceOffset += gridModel.LongitudePointCount * channels.Length;
				resultOffset += resultLongitudeCount * channels.Length;
			}

			return result;
		}


		public int GetValue(EarthPosition position, int channelOffset)
		{
			int gridIndex = gridModel.GetGridIndex(position.LongitudeInDegrees, position.LatitudeInDegrees);

			// int.MinValue from the grid model marks a position outside the grid and is passed on
			// unchanged; any other result is a stored byte from 0 to 255.
			if (gridIndex == int.MinValue) return int.MinValue;

			return Data[gridIndex * channels.Length + channelOffset];
		}

		public bool GetInterpolationValues(EarthPosition position, int channelOffset, out int topLeftValue, out int bottomLeftValue, out int topRightValue, out int bottomRightValue, out double percentageLeftRight, out double percentageBottomTop)
		{
			// The out values are set first because the method can return false before it reads any
			// sample.
			topLeftValue = 0;
			bottomLeftValue = 0;
			topRightValue = 0;
			bottomRightValue = 0;

			int bottomIndex;
			int topIndex;
			if (!gridModel.GetInterpolationGridIndices(position.LongitudeInDegrees, position.LatitudeInDegrees, out bottomIndex, out topIndex, out percentageLeftRight, out percentageBottomTop)) return false;

			topLeftValue = Data[topIndex * channels.Length + channelOffset];
			// When the horizontal fraction is exactly 0 the point lies on a column, so the
			// neighbour at index + 1 is not read and the left value is reused.
			topRightValue = percentageLeftRight == 0.0 ? topLeftValue : Data[(topIndex + 1) * channels.Length + channelOffset];

			bottomLeftValue = Data[bottomIndex * channels.Length + channelOffset];
			bottomRightValue = percentageLeftRight == 0.0 ? bottomLeftValue : Data[(bottomIndex + 1) * channels.Length + channelOffset];

			return true;
		}


		/// <summary>
		/// Returns the stored array itself, so changes made through it also change what
		/// GetChannelOffset finds.
		/// </summary>
		public byte[] Channels { get { return channels; } }
	}
}
