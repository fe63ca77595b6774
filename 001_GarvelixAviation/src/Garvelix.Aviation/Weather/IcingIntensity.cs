/*
 * Lists in-flight icing intensities, from none through light, moderate and severe, with optional
 * in-cloud or in-precipitation qualifiers. Each member carries a Description attribute with
 * display text.
 */
using System.ComponentModel;

namespace Garvelix.Aviation.Weather;

/// <summary>
/// Provides the intensity of in-flight icing.
/// </summary>
public enum IcingIntensity
{
	/// <summary>
	/// None takes the implicit value 0, so a default IcingIntensity means no icing.
	/// </summary>
	[Description("No icing")]
	None,

	[Description("Light icing")]
	Light,

	[Description("Light icing in cloud")]
	LightInCloud,

	[Description("Light icing in precipitation")]
	LightInPrecipitation,

	[Description("moderate icing")]
	Moderate,

	[Description("moderate icing in cloud")]
	ModerateInCloud,

	[Description("moderate icing in precipitation")]
	ModerateInPrecipitation,

	[Description("severe icing")]
	Severe,

	[Description("severe icing in cloud")]
	SevereInCloud,

	[Description("severe icing in precipitation")]
	SevereInPrecipitation,
}
