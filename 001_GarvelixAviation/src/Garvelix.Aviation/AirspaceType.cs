namespace Garvelix.Aviation;

/// <summary>
/// The kinds of airspace. Signed because -1 marks no type yet when writing the text format; real values fit a byte, as the airspace entity and the NOTAM search hints store them so.
/// </summary>
public enum AirspaceType
{
	/// <summary>
	/// The type is not known; such airspace is ignored when loading.
	/// </summary>
	Unknown = 0,

	/// <summary>
	/// A flight information region (FIR).
	/// </summary>
	Fir,

	/// <summary>
	/// A danger area (DANGER).
	/// </summary>
	DangerArea,

	/// <summary>
	/// A prohibited area (PROHIBITED).
	/// </summary>
	ProhibitedArea,

	/// <summary>
	/// A restricted area (RESTRICTED).
	/// </summary>
	RestrictedArea,

	/// <summary>
	/// A sporting area such as gliding or parachuting sites (SPORTING).
	/// </summary>
	Sporting,

	/// <summary>
	/// An airway (AIRWAY).
	/// </summary>
	Airway,

	/// <summary>
	/// A control zone or control area (CONTROLLED).
	/// </summary>
	CtrCta,

	/// <summary>
	/// An aerodrome traffic zone (ATZ).
	/// </summary>
	Atz,

	/// <summary>
	/// A military aerodrome traffic zone (MATZ).
	/// </summary>
	Matz,

	/// <summary>
	/// A parachuting area (PARACHUTE).
	/// </summary>
	Parachuting,

	/// <summary>
	/// Any other airspace (OTHER).
	/// </summary>
	Other,

	/// <summary>
	/// A radio service area (RADIO).
	/// </summary>
	Radio,

	/// <summary>
	/// An airspace made from a NOTAM (NOTAM).
	/// </summary>
	Notam,

	/// <summary>
	/// A transponder mandatory zone (TMZ).
	/// </summary>
	TransponderMandatoryZone,

	/// <summary>
	/// A radio mandatory zone (RMZ).
	/// </summary>
	RadioMandatoryZone,

	/// <summary>
	/// A nature reserve (NATURE).
	/// </summary>
	NatureZone,
}
