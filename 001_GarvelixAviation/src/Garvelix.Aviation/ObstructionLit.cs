namespace Garvelix.Aviation;

/// <summary>
/// Whether an obstruction is lit (Y, N or ? in the obstruction files).
/// </summary>
public enum ObstructionLit : byte
{
	/// <summary>
	/// The obstruction is not lit (N).
	/// </summary>
	No,

	/// <summary>
	/// The obstruction is lit (Y).
	/// </summary>
	Yes,

	/// <summary>
	/// It is not known whether the obstruction is lit (?).
	/// </summary>
	Unknown,
}
