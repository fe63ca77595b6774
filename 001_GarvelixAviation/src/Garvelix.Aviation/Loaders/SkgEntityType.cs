namespace Garvelix.Aviation.Loaders;

/// <summary>
/// List of SKG entity types.
/// </summary>
internal enum SkgEntityType
{
	/// <summary>
	/// Values are implicit from zero, so inserting or reordering members renumbers those after it.
	/// </summary>
	Land,
	Lake,
	BuiltUp,
	Railway,
	Railway2,
	Road,
	River,
	Trees,
	Road2,
	River2,
	Sand,
	SceneryLabel,
	GroundCover,
	PowerLineScenery,
	GeographicalBorder,
}
