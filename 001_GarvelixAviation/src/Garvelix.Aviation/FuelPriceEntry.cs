using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Represents a unit of fuel price knowledge.
	/// </summary>
	public class FuelPriceEntry
	{
		public EarthPosition Position;
		public FuelType FuelType;
		public decimal Price;
		public CurrencyType Currency;
		public DateTime Recorded;

		public FuelPriceEntry()
		{
		}
		public static readonly DateTime DateDatum = DateTime.SpecifyKind(new DateTime(2013, 8, 1), DateTimeKind.Utc);

		private Aerodrome aerodrome;
		private bool cachedAerodrome;

		/// <summary>
		/// Clears the cached aerodrome so that it is looked up again on next request.
		/// </summary>
		internal void ClearAerodromeCache()
		{
			this.aerodrome = null;
			this.cachedAerodrome = false;
		}

		/// <summary>
		/// Gets the aerodrome closest to the fuel price record.
		/// </summary>
		/// <param name="aerodromeManager">The aerodrome manager to use to find the aerodrome.</param>
		/// <returns>The nearest aerodrome as found by the aerodrome manager.</returns>
		public Aerodrome GetAerodrome(Managers.AerodromeManager aerodromeManager)
		{
			// Only the first call's manager is used; later calls return the cached result until
			// ClearAerodromeCache resets it.
			if (!cachedAerodrome)
			{
				aerodrome = aerodromeManager.FindNearest(Position, 1 /* nm */);
				// Set even when nothing lies within 1 nm, so a null result is cached too and not
				// searched again.
				cachedAerodrome = true;
			}
			return aerodrome;
		}
	}
}
