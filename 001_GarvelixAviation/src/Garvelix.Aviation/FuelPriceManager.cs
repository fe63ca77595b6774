using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Manages the current local knowledge of fuel prices.
	/// </summary>
	public class FuelPriceManager
	{
		private List<FuelPriceEntry> prices;

		public event EventHandler PricesChanged;

		/// <summary>
		/// Constructor.
		/// </summary>
		public FuelPriceManager()
		{
			prices = new List<FuelPriceEntry>();
		}

		/// <summary>
		/// Raises the PricesChanged event.
		/// </summary>
		protected virtual void OnPricesChanged(EventArgs e)
		{
			if (PricesChanged != null)
			{
				PricesChanged(this, e);
			}
		}

		/// <summary>
		/// Clears the runtime caches of any aerodromes.
		/// This is needed when the aerodrome manager gets fresh
		/// data behind this class's back, which would otherwise
		/// not pick up on it because it has cached the old instances.
		/// </summary>
		public void ClearAerodromeCaches()
		{
			foreach (var price in prices)
			{
				price.ClearAerodromeCache();
			}
		}

		/// <summary>
		/// Merges in new fuel prices.
		/// Previously known prices near the same location will be replaced.
		/// </summary>
		/// <param name="manager">The manager holding the new prices.</param>
		public void MergeNewFuelPrices(FuelPriceManager manager)
		{
			// Conflicts are collected before removal because FindPrices lazily enumerates the live
			// list. A later entry in the same batch replaces an earlier one at the same place.
			foreach (var newPrice in manager.Prices)
			{
				// Remove the old entries close by
				var conflicts = new List<FuelPriceEntry>();
				foreach (var oldPrice in FindPrices(newPrice.Position))
				{
					if (oldPrice.FuelType == newPrice.FuelType && 
						 oldPrice.Currency == newPrice.Currency)
					{
						conflicts.Add(oldPrice);
					}
				}
				foreach (var conflict in conflicts)
				{
					prices.Remove(conflict);
				}

				// Add the new prices
				prices.Add(newPrice);
			}
			// The event is raised once for the whole merge.
			OnPricesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Adds the given fuel price without any further checks or conversions.
		/// </summary>
		public void AddRawFuelPrice(FuelPriceEntry fuelPrice)
		{
			// Does not raise PricesChanged.
			prices.Add(fuelPrice);
		}

		/// <summary>
		/// Used to record that the price of some fuel near a specific location has changed.
		/// </summary>
		/// <param name="position">The position of the pump.</param>
		/// <param name="fuelType">The type of fuel.</param>
		/// <param name="currency">The currency in which the price is specified.</param>
		/// <param name="price">The price of the fuel.</param>
		public void FuelPriceReported(EarthPosition position, FuelType fuelType, CurrencyType currency, decimal price)
		{
			// See if there was any fuel prices previously registered near the same position,
			// in which case they can be replaced by this now better-known information
			for (int i = prices.Count - 1; i >= 0; i--)
			{
				var oldPrice = prices[i];
				// Iterating backwards keeps RemoveAt from shifting entries not yet visited. The
				// 0.1 degree box is a cheap filter before the great-circle test.
				if (oldPrice.FuelType == fuelType &&
					 oldPrice.Currency == currency &&
					 Math.Abs(oldPrice.Position.LatitudeInDegrees - position.LatitudeInDegrees) < 0.1 &&
					 Math.Abs(oldPrice.Position.LongitudeInDegrees - position.LongitudeInDegrees) < 0.1 &&
					 GreatCircle.CalculateDistance(oldPrice.Position, position) <= 0.5)
				{
					prices.RemoveAt(i);
					continue;
				}
			}

			// Add the newly reported price
			prices.Add(new FuelPriceEntry()
			{
				Position = position,
				FuelType = fuelType,
				Currency = currency,
				Price = price,
				Recorded = DateTime.UtcNow
			}
			);

			OnPricesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Yields any known fuel prices near the specified location.
		/// </summary>
		/// <param name="position">The position near which we want to ask about fuel prices.</param>
		public IEnumerable<FuelPriceEntry> FindPrices(EarthPosition position)
		{
			foreach (var price in prices)
			{
				if (Math.Abs(price.Position.LatitudeInDegrees - position.LatitudeInDegrees) < 0.1 &&
					 Math.Abs(price.Position.LongitudeInDegrees - position.LongitudeInDegrees) < 0.1 &&
					 GreatCircle.CalculateDistance(price.Position, position) <= 0.5)
				{
					yield return price;
				}
			}
		}

		/// <summary>
		/// Attempts to make an inference as to the likely currency of a position based on
		/// the other fuel prices at nearby locations.
		/// </summary>
		/// <param name="position">The location for which to find the probable currency.</param>
		/// <returns>The currency if it could be found; otherwise, CurrencyType.Invalid.</returns>
		public CurrencyType FindProbableCurrency(EarthPosition position)
		{
			foreach (var price in prices)
			{
				if (Math.Abs(price.Position.LatitudeInDegrees - position.LatitudeInDegrees) < 0.1 &&
					 Math.Abs(price.Position.LongitudeInDegrees - position.LongitudeInDegrees) < 0.1 &&
					 GreatCircle.CalculateDistance(price.Position, position) <= 0.5)
				{
					// Returns the first nearby entry in list order, whatever its fuel type.
					return price.Currency;
				}
			}
			return CurrencyType.Invalid;
		}

		/// <summary>
		/// Finds the best known fuel price given the specified location and fuel preferences.
		/// </summary>
		/// <param name="position">The position for which to find the price of fuel.</param>
		/// <param name="fuelType">The type of fuel.</param>
		/// <param name="currency">The currency in which the price is wanted.</param>
		/// <returns>The price of the fuel if it could be found; otherwise, decimal.Zero.</returns>
		public decimal FindPrice(EarthPosition position, FuelType fuelType, CurrencyType currency)
		{
			foreach (var price in FindPrices(position))
			{
				if (price.FuelType == fuelType && price.Currency == currency)
				{
					return price.Price;
				}
			}
			// Zero doubles as "not found", so a recorded price of zero cannot be told apart.
			return 0;
		}

		public IEnumerable<FuelPriceEntry> Prices
		{
			// Exposes the live list, so enumerating it while prices change throws.
			get { return prices; }
		}

		public void Deserialize(Stream stream)
		{
			// 16 bytes is the header (4 magic, 8 time, 4 count), so a file with zero entries is
			// exactly this long.
			if (stream.Length < 16)
			{
				throw new InvalidOperationException();
			}

			var reader = new BinaryReader(stream, Encoding.UTF8);
			
			int magic = reader.ReadInt32();
			if (magic != 0x3628C16D)
			{
				throw new InvalidOperationException();
			}

			// The time of writing must still be read to advance past it, but its value is not
			// used.
			long datum = reader.ReadInt64(); /* Super deprecated */
			DateTime.FromFileTimeUtc(datum);

			int count = reader.ReadInt32();
			// Each entry takes 14 bytes across the parallel arrays; for example, 10 entries need
			// at least 156 bytes. The cast to long keeps a large count from overflowing.
			if (count < 0 || stream.Length < 16L + (long)count * (4 + 4 + 1 + 2 + 1 + 2))
			{
				throw new InvalidOperationException();
			}
			
			float[] positions = new float[count * 2];
			byte[] buffer = reader.ReadBytes(positions.Length * 4); // 4 x float size
			Buffer.BlockCopy(buffer, 0, positions, 0, buffer.Length);

			byte[] fuel = reader.ReadBytes(count);
			
			ushort[] prices = new ushort[count];
			buffer = reader.ReadBytes(count * 2); // ushort size
			Buffer.BlockCopy(buffer, 0, prices, 0, buffer.Length);
			
			byte[] currencies = reader.ReadBytes(count);
			
			ushort[] recorded = new ushort[count];
			buffer = reader.ReadBytes(count * 2); // ushort size
			Buffer.BlockCopy(buffer, 0, recorded, 0, buffer.Length);

			// Existing prices are dropped only here, so an exception in the header checks or reads
			// above leaves them in place.
			this.prices.Clear();

			this.prices.Capacity = count;
			for (int i = 0;  i < count; i++)
			{
				var currency = CurrencyInformation.GetCurrency((CurrencyType)(0xFF & currencies[i]));
				// The fallback of 100 must match Serialize, or prices are read back scaled
				// wrongly.
				int multiplier = currency == null ? 100 : currency.SerializationMultiplier;
				
				var price = new FuelPriceEntry
				{
					Position = new EarthPosition(positions[i * 2 + 1], positions[i * 2]),
					FuelType = (FuelType)(0xFF & fuel[i]),
					Price = (decimal)prices[i] / multiplier,
					Currency = (CurrencyType)(0xFF & currencies[i]),
					Recorded = DateTime.SpecifyKind(FuelPriceEntry.DateDatum + TimeSpan.FromDays((double)recorded[i]), DateTimeKind.Utc)
				};

				this.prices.Add(price);
			}

			OnPricesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Serializes the data into a file in a compact format suitable for online publishing.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		public void Serialize(Stream stream)
		{
			// Disposing the writer also closes the caller's stream.
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
			{
				// Header
				//
				// 4 bytes - file magic
				// 8 bytes - time of writing
				// 4 bytes - number of items
				writer.Write(0x3628C16D);

				writer.Write(DateTime.UtcNow.ToFileTimeUtc());

				writer.Write(prices.Count);

				// As big array of lat/lon pairs:
				// 4 bytes - lat
				// 4 bytes - lon
				for (int i = 0; i < prices.Count; i++)
				{
					writer.Write((float)prices[i].Position.LatitudeInDegrees);
					writer.Write((float)prices[i].Position.LongitudeInDegrees);
				}

				// As a parallel array of fuel types:
				// 1 byte per entry
				for (int i = 0;  i < prices.Count; i++)
				{
					writer.Write((byte)prices[i].FuelType);
				}

				// As a parallel array of fuel prices:
				// 2 bytes per entry
				for (int i = 0; i < prices.Count; i++)
				{
					var currency = CurrencyInformation.GetCurrency(prices[i].Currency);
					int multiplier = currency == null ? 100 : currency.SerializationMultiplier;
				
					// With a multiplier of 100, 1.99 is stored as 199. The unchecked ushort cast
					// wraps any result above 65535, so anything over 655.35 wraps.
					ushort serialized = (ushort)(int)Math.Round(prices[i].Price * multiplier);

					writer.Write(serialized);
				}

				// As a parallel array of currencies:
				// 1 byte per entry
				for (int i = 0; i < prices.Count; i++)
				{
					writer.Write((byte)prices[i].Currency);
				}

				// As a parallel array of recording dates:
				// 2 bytes per entry
				for (int i = 0; i < prices.Count; i++)
				{
					var days = prices[i].Recorded - FuelPriceEntry.DateDatum;
					// Truncates to whole days; for example, 3.7 days is stored as 3.
					writer.Write((ushort)(int)days.TotalDays);
				}
			}
		}
	}
}
