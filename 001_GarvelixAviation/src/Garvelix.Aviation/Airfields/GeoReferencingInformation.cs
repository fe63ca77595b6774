namespace Garvelix.Aviation {

	/// <summary>
	/// Represents the information that places an <see cref="AirfieldPlate"/> on the earth.
	/// </summary>
	public class GeoReferencingInformation {
	}
}
