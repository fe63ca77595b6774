namespace Garvelix.Aviation.Managers;

/// <summary>
/// Represents a single line of magnetic declination (variation) data.
/// </summary>
internal struct MagneticDeclinationModelData
{
	public int Degree;
	public int Order;
	public float G;
	public float H;
	public float DG;
	public float DH;
	/// <summary>
	/// Seventh field of the line as text, null when absent.
	/// </summary>
	public string Irat;
	public int LineNumber;
}
