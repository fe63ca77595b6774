namespace Garvelix.Aviation.Loaders;

/// <summary>
/// Shapes geography type allows for different processing of the shape object.
/// </summary>
internal enum ShapeGeographyType
{

	/// <summary>
	///  Scenery Label rendered label
	/// </summary>
	SceneryLabel = 0,

	/// <summary>
	/// Geography type for natural ground coverage overlay
	/// </summary>
	GroundCover = 1,

	/// <summary>
	/// Geography type for river;
	/// </summary>
	River = 2,

	/// <summary>
	/// Geography type for roads
	/// </summary>
	Road = 3,

	/// <summary>
	/// Geography type for railways
	/// </summary>
	Railway = 4,

	/// <summary>
	/// Geography type for built up areas
	/// </summary>
	BuiltUp = 5,

	/// <summary>
	/// Geography type for sand and earth overlay
	/// </summary>
	Sand = 6,

	/// <summary>
	/// Geography type for land areas
	/// </summary>
	Land = 7,

	/// <summary>
	/// Geography type for power line marks
	/// </summary>
	PowerLineScenery = 8,

	/// <summary>
	/// Geographical Border
	/// </summary>
	GeographicalBorder = 9,

}
