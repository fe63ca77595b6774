namespace Garvelix.Aviation.Weather.Forecasts;

/// <summary>
/// Represents the different weather types used when loading model epoch files,.
/// </summary>
public enum ModelEpochFileType
{
	/// <summary>
	/// Wind.
	/// </summary>
	/// <remarks>
	/// Examples of the file name include “gfs.0p25.2023022000.f003.grib2.sdp” and “gfs.0p25.2023022006.f000.grib2.sdp”.
	/// </remarks>
	Wind,
}
