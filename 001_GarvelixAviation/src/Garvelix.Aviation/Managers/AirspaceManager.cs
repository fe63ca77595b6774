using System;
using System.Collections.Generic;

using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a manager that manages instances of <see cref="AirspaceEntity"/>.
	/// </summary>
	public class AirspaceManager : EntityManager<AirspaceEntity>
	{
		/// <summary>
		/// Creates a new instance of AirspaceManager.
		/// </summary>
		/// <param name="mapData">The map data manager the airspaces are mapped in.</param>
		public AirspaceManager(MapDataManager mapData) : base(mapData)
		{
		}

		/// <summary>
		/// Finds the airspaces with the given identifier (the REF of the airspace file), ignoring case and spaces,
		/// so that "EGD123" finds "EG D123".
		/// </summary>
		public IEnumerable<AirspaceEntity> FindAirspacesByIdentifier(string identifier)
		{
			// A null identifier throws here. The search is lazy and runs only when the result is
			// enumerated.
			string wanted = NormalizeIdentifier(identifier);
			foreach (AirspaceEntity airspace in this)
			{
				// Airspaces without an identifier never match.
				if (airspace.Identifier != null && NormalizeIdentifier(airspace.Identifier) == wanted)
					yield return airspace;
			}
		}

		private static string NormalizeIdentifier(string identifier)
		{
			// Only plain spaces are removed, so tabs and other whitespace still count.
			return identifier.Replace(" ", string.Empty).ToUpperInvariant();
		}

		/// <summary>
		/// Fills in the radio stations of every airspace from its radio contact, looking up the stations
		/// of aerodromes where the radio contact refers to an aerodrome service.
		/// </summary>
		public void PopulateRadioServices(AerodromeManager aerodromeManager)
		{
			// One list is passed to every airspace rather than one per airspace.
			List<RadioStation> sharedRadioStationList = new List<RadioStation>();
			foreach (AirspaceEntity airspace in this)
				airspace.PopulateRadioService(aerodromeManager, sharedRadioStationList);
		}

		/// <summary>
		/// Determines whether a radio contact refers to the radio service of an aerodrome rather than naming a callsign
		/// and frequency. Such a contact is written "ICAO:DESIGNATION", for example "EGKA:APP".
		/// </summary>
		/// <param name="radioContact">The radio contact of an airspace.</param>
		/// <param name="airfieldIcao">The ICAO identifier of the aerodrome, if a lookup.</param>
		/// <param name="designation">The designation of the aerodrome's radio station, if a lookup.</param>
		/// <returns>True if the radio contact is a lookup, false otherwise.</returns>
		public static bool IsRadioStationLookup(string radioContact, out IcaoEntity airfieldIcao, out string designation)
		{
			airfieldIcao = null;
			designation = null;

			// A null contact, or one without a colon, is not a lookup. The split is at the first
			// colon, so "EGKA:APP:X" gives the service "APP:X".
			int colon = radioContact == null ? -1 : radioContact.IndexOf(':');
			if (colon == -1)
				return false;

			string icao = radioContact.Substring(0, colon).Trim();
			string service = radioContact.Substring(colon + 1).Trim();
			// A service containing a space, such as "EGKA:APP 2", is not a lookup. Both out values
			// stay null on every false return.
			if (!IcaoEntity.IsValidIdentifier(icao) || service.Length == 0 || service.IndexOf(' ') != -1)
				return false;

			airfieldIcao = IcaoEntity.GetIcaoEntity(icao);
			designation = service;
			return true;
		}
	}
}
