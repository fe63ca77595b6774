namespace Garvelix.Aviation;

/// <summary>
/// The currency of a fuel price, named by its ISO 4217 code. Stored as a byte in the fuel price files.
/// </summary>
public enum CurrencyType : byte
{
	/// <summary>
	/// No currency.
	/// </summary>
	Invalid = 0,

	/// <summary>
	/// Pound sterling.
	/// </summary>
	GBP,

	/// <summary>
	/// Euro.
	/// </summary>
	EUR,

	/// <summary>
	/// United States dollar.
	/// </summary>
	USD,

	/// <summary>
	/// Swiss franc.
	/// </summary>
	CHF,

	/// <summary>
	/// Swedish krona.
	/// </summary>
	SEK,

	/// <summary>
	/// Norwegian krone.
	/// </summary>
	NOK,

	/// <summary>
	/// Danish krone.
	/// </summary>
	DKK,

	/// <summary>
	/// Polish zloty.
	/// </summary>
	PLN,

	/// <summary>
	/// Czech koruna.
	/// </summary>
	CZK,

	/// <summary>
	/// Hungarian forint.
	/// </summary>
	HUF,

	/// <summary>
	/// Icelandic krona.
	/// </summary>
	ISK,

	/// <summary>
	/// Japanese yen.
	/// </summary>
	JPY,

	/// <summary>
	/// South Korean won.
	/// </summary>
	KRW,

	/// <summary>
	/// Australian dollar.
	/// </summary>
	AUD,

	/// <summary>
	/// Canadian dollar.
	/// </summary>
	CAD,

	/// <summary>
	/// New Zealand dollar.
	/// </summary>
	NZD,

	/// <summary>
	/// South African rand.
	/// </summary>
	ZAR,
}
