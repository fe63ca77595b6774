namespace Garvelix.Aviation.Managers;

/// <summary>
/// Represents a single line of magnetic declination (variation) data.
/// </summary>
internal struct MagneticDeclinationModelData
{
	public int Field1;
	public int Field2;
	public float Field3;
	public float Field4;
	public float Field5;
	public float Field6;
	public string Irat;
	public int LineNumber;
}
