namespace Garvelix.Aviation;

/// <summary>
/// List of runway surface types.
/// </summary>
public enum RunwaySurfaceType : byte
{
	/// <summary>
	/// Concrete is zero, so an unset surface reads as Concrete, not Unknown.
	/// </summary>
	Concrete,
	Asphalt,
	Gravel,
	Water,
	Grass,
	Ice,
	Metal,
	Sand,
	Unknown,
	Snow,
	Earth,
	Mixed,
}
