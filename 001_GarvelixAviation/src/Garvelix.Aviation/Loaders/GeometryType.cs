namespace Garvelix.Aviation.Loaders;

/// <summary>
/// The kinds of geometry, as stored in the float geometry format.
/// </summary>
public enum GeometryType
{
	/// <summary>
	/// A polygon.
	/// </summary>
	Polygon = 0,

	/// <summary>
	/// A circle.
	/// </summary>
	Circle = 1,

	/// <summary>
	/// A shape of line and arc steps.
	/// </summary>
	Complex = 2,

	/// <summary>
	/// A polygon with holes.
	/// </summary>
	HolyPolygon = 3,

	/// <summary>
	/// A polyline.
	/// </summary>
	Polyline = 4,

	/// <summary>
	/// A single position.
	/// </summary>
	Point = 5,
}
