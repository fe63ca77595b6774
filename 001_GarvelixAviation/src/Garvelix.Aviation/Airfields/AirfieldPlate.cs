namespace Garvelix.Aviation {

	/// <summary>
	/// Represents a published chart (plate) of an airfield, such as an instrument approach chart.
	/// </summary>
	public class AirfieldPlate {
	}
}
