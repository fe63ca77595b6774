using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Describes how prices in a currency are stored.
	/// </summary>
	public class CurrencyInformation
	{
		/// <summary>
		/// Shared instances; every currency maps to one of these two.
		/// </summary>
		private static readonly CurrencyInformation hundredths = new CurrencyInformation(100);
		private static readonly CurrencyInformation wholeUnits = new CurrencyInformation(1);

		/// <summary>
		/// With 100, a price of 1.25 is stored as 125, so the largest storable price is 655.35.
		/// With 1, a price of 450 is stored as 450.
		/// </summary>
		private int serializationMultiplier;

		private CurrencyInformation(int serializationMultiplier)
		{
			this.serializationMultiplier = serializationMultiplier;
		}

		/// <summary>
		/// Gets the information about a currency.
		/// </summary>
		/// <returns>The information, or null for CurrencyType.Invalid and values that are no currency.</returns>
		public static CurrencyInformation GetCurrency(CurrencyType currency)
		{
			// Enum.IsDefined rejects byte values cast to CurrencyType that name no currency.
			if (currency == CurrencyType.Invalid || !Enum.IsDefined(typeof(CurrencyType), currency))
			{
				return null;
			}

			// Currencies without a minor unit in use, whose fuel prices run to hundreds or thousands of units
			switch (currency)
			{
				case CurrencyType.HUF:
				case CurrencyType.ISK:
				case CurrencyType.JPY:
				case CurrencyType.KRW:
					return wholeUnits;
				default:
					return hundredths;
			}
		}

		/// <summary>
		/// Gets the number a price is multiplied by to be stored as a whole number (up to 65535) in the fuel price files.
		/// </summary>
		public int SerializationMultiplier
		{
			get { return serializationMultiplier; }
		}
	}
}
