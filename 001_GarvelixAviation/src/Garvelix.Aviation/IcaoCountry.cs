/*
 * Maps two-letter ICAO identifier prefixes to country names, using a fixed table that is built the
 * first time Countries is read. Find looks a country up by its exact prefix. GetUsedIcaoCountries
 * reduces the aerodromes held by an AerodromeManager to the countries their identifiers fall
 * under. Both walk the same shared array, so their results come out in table order.
 */
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Represents a country under ICAO, identified by the two-letter
	/// prefix of its identifiers.
	/// </summary>
	public class IcaoCountry
	{
        public string Name;
        /// <summary>
        /// Compared as-is against the first two characters of an upper-cased entity identifier, so
        /// an entry matches only if it is upper-case.
        /// </summary>
        public string Code;

		public IcaoCountry(string name, string code)
		{
		    Name = name;
		    Code = code;
		}

		/// <summary>
		/// A general overload to give us a proper description for debugging purposes.
		/// </summary>
		public override string ToString()
		{
			// For example "LF, France".
			return Code + ", " + Name;
		}

		/// <summary>
		/// Backing store for Countries; it is null until the getter first runs and is reused on
		/// every later call.
		/// </summary>
		private static IcaoCountry[] countries;

		public static IEnumerable<IcaoCountry> GetUsedIcaoCountries(Managers.AerodromeManager airfieldManager)
		{
			// Serves only as a set of prefixes; writing true again for a repeated prefix still
			// leaves one entry per country.
			Dictionary<string, bool> used = new Dictionary<string, bool>();

			foreach (Aerodrome aerodrome in airfieldManager)
			{
				// Aerodromes without an ICAO entity add no prefix.
				if (aerodrome.IcaoEntity != null)
				{
					// Entity identifiers are always four characters, so two are always there to
					// take; "EGLL" yields "EG".
					string code = aerodrome.IcaoEntity.Identifier.Substring(0, 2);

					used[code] = true;
				}
			}

			List<IcaoCountry> usedCountries = new List<IcaoCountry>();

            // Walking the table rather than the prefix set drops prefixes that have no entry and
            // returns countries in table order: aerodromes EGLL, EGKK and LFPG give France, then
            // United Kingdom.
            foreach (IcaoCountry c in IcaoCountry.Countries)
            {
                if (used.ContainsKey(c.Code))
                    usedCountries.Add(c);
            }

			return usedCountries;
		}


		/// <summary>
		/// Linear, case-sensitive scan that returns null when no entry has exactly this code,
		/// including for lower-case input such as "lf".
		/// </summary>
		public static IcaoCountry Find(string code)
		{
			foreach (IcaoCountry c in IcaoCountry.Countries)
			{
				if (c.Code == code)
					return c;
			}

			return null;
		}

		public static IcaoCountry[] Countries
		{
			get {

                // Built once, so later calls return the same array and any change made to it is
                // seen by Find and GetUsedIcaoCountries.
                if (countries == null)
                {
                    countries = new IcaoCountry[]
                      {
                        new IcaoCountry("Albania", "LA"),
                        new IcaoCountry("Algeria", "DA"),
                        new IcaoCountry("Austria", "LO"),
                        new IcaoCountry("Belarus", "UM"),
                        new IcaoCountry("Belgium", "EB"),
                        new IcaoCountry("Bosnia and Herzegovina", "LQ"),
                        new IcaoCountry("Bulgaria", "LB"),
                        new IcaoCountry("Croatia", "LD"),
                        new IcaoCountry("Cyprus", "LC"),
                        new IcaoCountry("Czech Republic", "LK"),
                        new IcaoCountry("Denmark", "EK"),
                        new IcaoCountry("Estonia", "EE"),
                        new IcaoCountry("Finland", "EF"),
                        new IcaoCountry("France", "LF"),
                        new IcaoCountry("Georgia", "UG"),
                        new IcaoCountry("Germany", "ED"),
                        new IcaoCountry("Greece", "LG"),
                        new IcaoCountry("Greenland", "BG"),
                        new IcaoCountry("Hungary", "LH"),
                        new IcaoCountry("Iceland", "BI"),
                        new IcaoCountry("Ireland", "EI"),
                        new IcaoCountry("Italy", "LI"),
                        new IcaoCountry("Latvia", "EV"),
                        new IcaoCountry("Lithuania", "EY"),
                        new IcaoCountry("North Macedonia", "LW"),
                        new IcaoCountry("Malta", "LM"),
                        new IcaoCountry("Moldova", "LU"),
                        new IcaoCountry("Morocco", "GM"),
                        new IcaoCountry("Netherlands", "EH"),
                        new IcaoCountry("Norway", "EN"),
                        new IcaoCountry("Poland", "EP"),
                        new IcaoCountry("Portugal", "LP"),
                        new IcaoCountry("Romania", "LR"),
                        new IcaoCountry("Serbia and Montenegro", "LY"),
                        new IcaoCountry("Slovakia", "LZ"),
                        new IcaoCountry("Slovenia", "LJ"),
                        new IcaoCountry("Spain", "LE"),
                        new IcaoCountry("Sweden", "ES"),
                        new IcaoCountry("Switzerland", "LS"),
                        new IcaoCountry("Turkey", "LT"),
                        new IcaoCountry("Ukraine", "UK"),
                        new IcaoCountry("United Kingdom", "EG"),
                    };
                }

				return countries; 
			}
		}
    }
}
