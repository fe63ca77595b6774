using System.Collections.ObjectModel;

namespace Garvelix.Aviation
{
	/// <summary>
	/// A list of ICAO flight plan equipment codes (item 10), e.g. 'S', 'D', 'F', 'G', 'Y' for
	/// communication, navigation and approach aid equipment, or 'C', 'S' for surveillance equipment.
	/// </summary>
	public class AircraftEquipmentList : Collection<string>
	{
		/// <summary>
		/// Creates the standard communication, navigation and approach aid equipment: 'S' (VHF RTF, VOR and ILS).
		/// </summary>
		public static AircraftEquipmentList CreateStandardCna()
		{
			// A new list is built on every call, so adding codes to one result never changes
			// another caller's list.
			return new AircraftEquipmentList { "S" };
		}

		/// <summary>
		/// Creates the standard surveillance equipment: 'C' (transponder mode A and C).
		/// </summary>
		public static AircraftEquipmentList CreateStandardSurv()
		{
			// Holds only 'C'; extra surveillance codes can be added to this new list.
			return new AircraftEquipmentList { "C" };
		}
	}
}
