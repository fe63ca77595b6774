using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Regular airspace (a danger area, a TRA, ...) published by a NOTAM and saved with it.
	/// </summary>
	public class NotamExplicitAirspace : AirspaceEntity
	{
		private Notam notam;

		public NotamExplicitAirspace(Notam notam, AirspaceType type, AirspaceClassification classification, AirspaceActive active,
			AirspaceApplicability applicability, string name, string identifier, string subtype, string radioContact,
			string phoneContact, string notes, AreaGeometry geometry, VerticalGeometry verticalGeometry)
			: base(type, classification, active, applicability, name, identifier, subtype, radioContact, phoneContact, notes, geometry, verticalGeometry)
		{
			this.notam = notam;
		}

		/// <summary>
		/// Gets the NOTAM that published the airspace.
		/// </summary>
		public Notam Notam
		{
			get { return notam; }
		}
	}
}
