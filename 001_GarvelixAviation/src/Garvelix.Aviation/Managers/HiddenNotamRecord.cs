using System;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Provides information about a NOTAM that is to be hidden.
	/// </summary>
	internal struct HiddenNotamRecord
	{
		/// <summary>
		/// The NOTAM identifier.
		/// </summary>
		public NotamIdentifier Identifier;

		/// <summary>
		/// The ICAO entity.
		/// </summary>
		public IcaoEntity SourceFirBriefing;

		/// <summary>
		/// The effective date time for the record.
		/// </summary>
		public DateTime Effective;
	}
}
