using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Airspace of type NOTAM that shows a NOTAM on the map, named after the NOTAM's subject.
	/// </summary>
	public class NotamDefaultAirspace : AirspaceEntity
	{
		private Notam notam;

		private NotamDefaultAirspace(Notam notam, AreaGeometry geometry, VerticalGeometry verticalGeometry, string notes)
			: base(AirspaceType.Notam, AirspaceClassification.Unknown, AirspaceActive.ByNotam, AirspaceApplicability.Unspecified,
				NotamInterpretation.GetNotamSubject(notam), notam.Identifier.ToString(), string.Empty, string.Empty, string.Empty,
				notes, geometry, verticalGeometry)
		{
			this.notam = notam;
		}

		/// <summary>
		/// Gets the NOTAM the airspace shows.
		/// </summary>
		public Notam Notam
		{
			get { return notam; }
		}

		/// <summary>
		/// Creates the airspace of a NOTAM with a geometry of its own, e.g. one drawn for the NOTAM and saved with it.
		/// </summary>
		public static NotamDefaultAirspace CreateWithExplicitGeometry(Notam notam, AreaGeometry geometry, VerticalGeometry verticalGeometry, string notes)
		{
			return new NotamDefaultAirspace(notam, geometry, verticalGeometry, notes);
		}

		/// <summary>
		/// Creates the airspace of a NOTAM from its Q-line: the circle of its position and radius, between its lower and upper flight levels
		/// or the F) and G) limits if given. The E) text is the notes.
		/// </summary>
		public static NotamDefaultAirspace CreateWithDefaultGeometry(Notam notam, NotamManager notamManager)
		{
			return new NotamDefaultAirspace(notam, Notam.CreateNotamLateralGeometry(notam.Position, notam.Radius),
				Notam.CreateNotamVerticalGeometry(notam.LowerFlightLevel, notam.UpperFlightLevel, notam.ItemF, notam.ItemG), notam.ItemE);
		}
	}
}
