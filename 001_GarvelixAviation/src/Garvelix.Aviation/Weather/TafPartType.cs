namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Describes the possible types of TAF report.
	/// </summary>
	public enum TafPartType
	{
		/// <summary>
		/// This TAF report represents the main part.
		/// </summary>
		Main,

		/// <summary>
		/// This TAF report represents a temporary condition. These are typically signified by FM, TEMPO, or PROB.
		/// </summary>
		Temporary,

		/// <summary>
		/// This TAF report repreents a becoming condition. These are typically signified by BECMG.
		/// </summary>
		Becoming,
	}
}
