namespace Garvelix.Aviation;

/// <summary>
/// The kinds of airfield line label.
/// </summary>
public enum LineLabelType : byte
{
	/// <summary>
	/// A label showing the direction of the flow of traffic.
	/// </summary>
	Flow = 0,
}
