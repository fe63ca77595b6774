/*
 * Manages geography entities and sets the Clipping of world-view and local terrain so each
 * country's two kinds are restricted to their own views. World-view terrain is indexed by country
 * code. Adding local terrain for a country marks that country's world-view terrain WorldViewOnly
 * and the local terrain LocalViewOnly; removing local terrain sets the world-view terrain back to
 * AllViews. Each public method updates these flags under its own lock and then hands the package
 * to the base class. A fixed static list of regions is exposed as WorldTerrainRegions.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	public class GeographyManager : EntityManager<GeographyEntity>
	{
		static List<SphereRegion> worldTerrainRegions;
		/// <summary>
		/// The static constructor builds the list once, and all instances share it;
		/// WorldTerrainRegions returns this same list object.
		/// </summary>
		static GeographyManager()
		{
			worldTerrainRegions = new List<SphereRegion>(new SphereRegion[] {
				SphereRegion.FromWNES(-8.555, 43.28, -1.83, 37.249),
				 SphereRegion.FromWNES(-1.958000, 43.268000, -0.369000, 38.440000 ),
				 SphereRegion.FromWNES(-1.220000, 44.506000, 2.985000, 41.838000 ),
				 SphereRegion.FromWNES(-0.642000, 49.252000, 6.982000, 43.594000 ),
				 SphereRegion.FromWNES(1.798000, 50.900000, 12.214000, 44.471000 ),
				 SphereRegion.FromWNES(4.751000, 52.841000, 12.214000, 50.910000 ),
				 SphereRegion.FromWNES(8.362000, 53.563000, 30.046000, 45.852000 ),
				 SphereRegion.FromWNES(15.745000, 54.187000, 35.824000, 46.684000 ),
				 SphereRegion.FromWNES(21.330000, 56.918000, 37.750000, 53.276000 ),
				 SphereRegion.FromWNES(24.621000, 59.357000, 35.551000, 56.672000 ),
				 SphereRegion.FromWNES(16.066000, 48.246000, 28.521000, 43.653000 ),
				 SphereRegion.FromWNES(19.677000, 44.860000, 27.365000, 41.031000 ),
				 SphereRegion.FromWNES(20.672000, 41.478000, 22.534000, 39.116000 ),
				 SphereRegion.FromWNES(27.686000, 40.228000, 31.394000, 37.095000 ),
				 SphereRegion.FromWNES(29.997000, 40.862000, 48.647000, 36.954000 ),
				 SphereRegion.FromWNES(10.314000, 45.684000, 12.211000, 43.706000 ),
				 SphereRegion.FromWNES(10.814000, 43.789000, 13.058000, 42.787000 ),
				 SphereRegion.FromWNES(12.018000, 43.231000, 13.752000, 42.019000 ),
				 SphereRegion.FromWNES(12.991000, 42.019000, 14.888000, 41.358000 ),
				 SphereRegion.FromWNES(14.156000, 41.372000, 16.092000, 40.864000 ),
				 SphereRegion.FromWNES(15.032000, 40.879000, 16.824000, 40.367000 ),
				 SphereRegion.FromWNES(13.684000, 37.941000, 15.061000, 37.231000 ),
				 SphereRegion.FromWNES(8.590000, 40.828000, 9.591000, 39.279000 ),
				 SphereRegion.FromWNES(-2.648000, 53.536000, -0.029000, 50.930000 ),
				 SphereRegion.FromWNES(-3.785000, 52.762000, 0.250000, 51.599000 ),
				 SphereRegion.FromWNES(-2.696000, 54.380000, -0.491000, 51.635000 ),
				 SphereRegion.FromWNES(-8.590000, 54.204000, -6.548000, 52.293000 ),
				 SphereRegion.FromWNES(7.800000, 62.645000, 16.997000, 59.941000 ),
				 SphereRegion.FromWNES(13.033000, 65.803000, 17.671000, 62.630000 ),
				 SphereRegion.FromWNES(15.456000, 67.073000, 20.961000, 64.161000 ),
				 SphereRegion.FromWNES(17.944000, 69.108000, 31.811000, 65.928000 ),
				 SphereRegion.FromWNES(25.519000, 66.019000, 33.994000, 60.704000 ),
				 SphereRegion.FromWNES(21.764000, 63.142000, 28.842000, 60.704000 ),
				 SphereRegion.FromWNES(12.968000, 61.024000, 16.114000, 56.483000 ),
				 SphereRegion.FromWNES(-121.157000, 48.860000, -95.277000, 36.394000 ),
				 SphereRegion.FromWNES(-117.064000, 46.261000, -84.262000, 32.980000 ),
				 SphereRegion.FromWNES(-88.716000, 41.493000, -77.401000, 35.125000 ),
				 SphereRegion.FromWNES(-105.268000, 41.493000, -81.674000, 31.093000 ),
				 SphereRegion.FromWNES(-76.257000, 57.707000, -62.655000, 50.457000 ),
				 SphereRegion.FromWNES(-84.789000, 50.610000, -71.141000, 46.882000 ),
				 SphereRegion.FromWNES(-92.378000, 54.316000, -82.808000, 48.508000 ),
				 SphereRegion.FromWNES(-122.602000, 56.696000, -88.897000, 49.411000 ),
				 SphereRegion.FromWNES(-129.403000, 66.240000, -95.277000, 54.065000 ),
				 SphereRegion.FromWNES(-140.598000, 67.493000, -109.300000, 60.517000 ),
				 SphereRegion.FromWNES(-159.918000, 69.562000, -141.139000, 61.595000 ),
				 SphereRegion.FromWNES(-122.120000, 50.572000, -74.873000, 40.172000 )});
		}

		public static IEnumerable<SphereRegion> WorldTerrainRegions
		{
			get
			{
				return worldTerrainRegions;
			}
		}

		/// <summary>
		/// Maps a country code to every world-view tile loaded with it. Tiles with an empty code
		/// are not stored, and entries are only ever appended.
		/// </summary>
		Dictionary<string, List<TerrainGeography>> worldViewCountries;

		public GeographyManager(MapDataManager entityLoader)
			: base(entityLoader)
		{
			this.worldViewCountries = new Dictionary<string, List<TerrainGeography>>();
		}

		/// <summary>
		/// Guards worldViewCountries and the Clipping updates; the base AddPackage and
		/// RemovePackage calls run after it is released.
		/// </summary>
		object sync = new object();

		public void AddWorldTerrain(EntityPackage<GeographyEntity> package, bool backgroundLoading)
		{
			lock(sync)
			{
				// Every entity in the package is cast to TerrainGeography, so any other entity
				// type throws InvalidCastException. Adding the same package twice lists its tiles
				// twice.
				foreach (TerrainGeography tg in package.Entities)
				{
					tg.IsWorldView = true;
					// CountryCode must not be null here, because its Length is read.
					if (tg.CountryCode.Length != 0)
					{
						List<TerrainGeography> worldViewTerrain;
						if (this.worldViewCountries.TryGetValue(tg.CountryCode, out worldViewTerrain) == false)
						{
							worldViewTerrain = new List<TerrainGeography>();
							this.worldViewCountries[tg.CountryCode] = worldViewTerrain;
						}

						worldViewTerrain.Add(tg);
					}
				}
			}
			
			AddPackage(package, backgroundLoading);
		}

		public void RemoveLocalTerrain(EntityPackage<GeographyEntity> package, bool backgroundLoading)
		{
			lock(sync)
			{
				// Records the countries already handled in this package, so each country's
				// world-view terrain is reset only once. Example: tiles coded FR, FR, DE reset
				// FR's list once and DE's list once.
				List<string> worldViewCountriesToClip = new List<string>();
				// Remove the local view shadow
				foreach (TerrainGeography tg in package.Entities)
				{
					if (worldViewCountriesToClip.Contains(tg.CountryCode) == false)
					{
						List<TerrainGeography> worldViewTerrain;
						if (this.worldViewCountries.TryGetValue(tg.CountryCode, out worldViewTerrain))
						{
							foreach (TerrainGeography worldViewTg in worldViewTerrain)
								worldViewTg.Clipping = TerrainClipping.AllViews;
						}
						worldViewCountriesToClip.Add(tg.CountryCode);
					}
				}
			}

			RemovePackage(package, backgroundLoading);
		}

		public void AddLocalTerrain(EntityPackage<GeographyEntity> package, bool backgroundLoading)
		{
			lock (sync)
			{
				foreach (TerrainGeography tg in package.Entities)
				{
					List<TerrainGeography> worldViewTerrain;
					// Only world-view terrain added before this call is clipped. AddWorldTerrain
					// does not look at local terrain that is already loaded, so world terrain must
					// be added first.
					if (tg.CountryCode.Length != 0 && this.worldViewCountries.TryGetValue(tg.CountryCode, out worldViewTerrain))
					{
						foreach (TerrainGeography worldViewTg in worldViewTerrain)
							worldViewTg.Clipping = TerrainClipping.WorldViewOnly;
						// Local tiles whose country has no world-view terrain keep their current
						// Clipping.
						if (worldViewTerrain.Count != 0)
							tg.Clipping = TerrainClipping.LocalViewOnly;

					}
				}
			}

			AddPackage(package, backgroundLoading);
		}
	}
}
