namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a change to the activation of an airspace published in an Airspace Use Plan (AUP).
	/// </summary>
	public class AupAirspaceChange
	{
	}
}
