/*
 * Reads and writes spot elevations in two binary layouts. The first is a headerless run of 20-byte
 * records: an int elevation and two doubles in radians. The second starts with the unnamed and
 * named counts, then all positions as degree pairs, then one 4-byte value per spot, then the names
 * of the named spots, with unnamed spots always first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Garvelix.Mapping;





namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Contains methods to read and write SPOT_ELEVATIONS.DAT files, all
	/// chart format versions.
	/// </summary>
	public static class SpotElevationLoader
	{
        public static EntityPackage<SpotElevation> LoadSpotElevations(Stream stream)
		{
			// The array is sized at 20 bytes per record, so a 100-byte stream gives 5 spots; the
			// stream must hold whole records from its start. Disposing the reader also closes the
			// stream.
			SpotElevation[] spotElevations = new SpotElevation[(int)stream.Length / 20];
			using(BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
			{
				int spotElevationCounter = 0;
				while(stream.Position < stream.Length)
				{
					int elevationFeet = reader.ReadInt32();
					double longitude = reader.ReadDouble();
					double latitude = reader.ReadDouble();

					// The int is cast to ushort, so values outside 0..65535 wrap: 70000 becomes
					// 4464.
					spotElevations[spotElevationCounter++] = new SpotElevation(
						EarthPosition.FromRadians(latitude, longitude),
						null,
						(ushort)elevationFeet,
                        0);
				}
			}
			return new EntityPackage<SpotElevation>(spotElevations);
		}




		public static void WriteSpotElevations(Stream stream,List<SpotElevation> spotElevations)
		{
            // Writes the same 20-byte records LoadSpotElevations reads, with no header; the writer
            // is not disposed, so the stream stays open.
            BinaryWriter output = new BinaryWriter(stream, UTF8Encoding.UTF8);
            
            foreach(SpotElevation spot in spotElevations)
            {
                output.Write((int)spot.ElevationFeet);
                output.Write(spot.Position.LatitudeInRadians);
                output.Write(spot.Position.LongitudeInRadians);
            }
		}




        public static EntityPackage<SpotElevation> LoadSpotElevations2(Stream stream, ChartLoadingEnvironment loadingEnvironment)
		{
			BinaryReader reader = new BinaryReader(stream);

			int cleverCount = reader.ReadInt32();
			int namedCount  = reader.ReadInt32();

			SpotElevation[] spotElevations = new SpotElevation[cleverCount + namedCount];

			// Points first
			byte[] terrainBytes = loadingEnvironment.ByteArrayCache.Rent((cleverCount + namedCount) * 2 * 8);
			stream.ReadExactly(terrainBytes, 0, (cleverCount + namedCount) * 2 * 8);
			var doublePoints = MemoryMarshal.Cast<byte, double>(terrainBytes);

			// Elevations second
			byte[] elevationBytes = loadingEnvironment.ByteArrayCache.Rent((cleverCount + namedCount) * 4);
			stream.ReadExactly(elevationBytes, 0, (cleverCount + namedCount) * 4);
			var uintElevations = MemoryMarshal.Cast<byte, uint>(elevationBytes);

			int count = 0;
			// Indices below cleverCount are unnamed; named spots follow and take the trailing
			// strings in the same order.
			for(int i = 0; i < cleverCount; i++)
			{
				spotElevations[count] = new SpotElevation(
					new EarthPosition(doublePoints[count * 2 + 1], doublePoints[count * 2 + 0]),
					null,
					uintElevations[count]);
				count++;
			}
			for(int i = 0; i < namedCount; i++)
			{
				spotElevations[count] = new SpotElevation(
					new EarthPosition(doublePoints[count * 2 + 1], doublePoints[count * 2 + 0]),
					reader.ReadString(),
					uintElevations[count]);
				count++;
			}

			loadingEnvironment.ByteArrayCache.Return(terrainBytes);
			loadingEnvironment.ByteArrayCache.Return(elevationBytes);

			return new EntityPackage<SpotElevation>(spotElevations);
		}




		public static void WriteSpotElevations2(Stream stream, List<SpotElevation> spotElevations)
		{
			BinaryWriter output = new BinaryWriter(stream, UTF8Encoding.UTF8);

			List<SpotElevation> named = new List<SpotElevation>();
			List<SpotElevation> clever = new List<SpotElevation>();
			// Splitting on a null Name yields the counts and section order LoadSpotElevations2
			// expects.
			foreach(SpotElevation se in spotElevations)
			{
				if(se.Name != null)
				{
					named.Add(se);
				}
				else
				{
					clever.Add(se);
				}
			}

			output.Write(clever.Count);
			output.Write(named.Count);


			foreach(SpotElevation spot in clever)
			{
				output.Write((double)spot.Position.LatitudeInDegrees);
				output.Write((double)spot.Position.LongitudeInDegrees);
			}
			foreach(SpotElevation spot in named)
			{
				output.Write((double)spot.Position.LatitudeInDegrees);
				output.Write((double)spot.Position.LongitudeInDegrees);
			}
			foreach(SpotElevation spot in clever)
			{
				// LoadSpotElevations2 reads this back as one uint per spot, so CleverData must
				// occupy 4 bytes.
				output.Write(spot.CleverData);
			}
			foreach(SpotElevation spot in named)
			{
				output.Write(spot.CleverData);
			}
			foreach(SpotElevation spot in named)
			{
				output.Write(spot.Name);
			}
		}
	}
}
