namespace Garvelix.Aviation.Loaders;

/// <summary>
/// The kinds of step of a complex geometry in the float geometry format; any other value is an arc step.
/// </summary>
internal enum ComplexGeometryStepType
{
	/// <summary>
	/// A straight line to the step's point.
	/// </summary>
	Line = 0,
}
