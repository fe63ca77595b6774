namespace Garvelix.Aviation;

/// <summary>
/// The types of fuel. Stored as a byte in the fuel price files and the aerodrome files.
/// </summary>
public enum FuelType : byte
{
	/// <summary>
	/// AVGAS 100LL (AVGAS).
	/// </summary>
	AvGas100LL,

	/// <summary>
	/// Jet A1 (JETA).
	/// </summary>
	JetA,

	/// <summary>
	/// Motor gasoline (MOGAS).
	/// </summary>
	Mogas,

	/// <summary>
	/// Unleaded AVGAS UL91 (UL91).
	/// </summary>
	AvGasUL91,

	/// <summary>
	/// Electricity for electric aircraft (ELECTRIC).
	/// </summary>
	Electricity,

	/// <summary>
	/// No fuel.
	/// </summary>
	None,
}
