/*
 * Provides invariant-culture helpers that count sequences and convert float, double and decimal
 * values to fixed-decimal strings and back. In the float and double pairs, NaN is written as an
 * empty string and an empty string parses back to NaN.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Garvelix.Aviation.Loaders
{
	public static class SerializationUtilities
	{
		/// <summary>
		/// Counts by walking the whole enumerator, so a lazy sequence is fully evaluated.
		/// </summary>
		public static int GetEnumCount(IEnumerable ie)
		{
			int count = 0;
			IEnumerator iEnumerator = ie.GetEnumerator();
			while (iEnumerator.MoveNext())
				count++;
			return count;
		}

		/// <summary>
		/// Arrays and List&lt;T&gt; are counted directly without enumerating; any other sequence is
		/// walked once.
		/// </summary>
		public static int GetEnumCount<T>(this IEnumerable<T> ie)
		{
			// Optimize for common types
			T[] ary = ie as T[];
			if (ary != null)
				return ary.Length;
			List<T> list = ie as List<T>;
			if (list != null)
				return list.Count;

			// Just enumerate and count if no optimization is possible
			int count = 0;
			IEnumerator iEnumerator = ie.GetEnumerator();
			while (iEnumerator.MoveNext())
				count++;
			return count;
		}

		public static string ConvertToString(this float value)
		{
			return ConvertToString(value, 2);
		}

		/// <summary>
		/// e.g. 1.5f with 2 places gives "1.50"; NaN gives an empty string.
		/// </summary>
		public static string ConvertToString(float value, int decimalPlaces)
		{
			if (float.IsNaN(value))
				return string.Empty;
			return value.ToString("f" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		public static float ParseFloat(this string value)
		{
			if (value.Length == 0)
				return float.NaN;
			return float.Parse(value, CultureInfo.InvariantCulture);
		}

		public static string ConvertToString(this double value)
		{
			if (double.IsNaN(value))
				return string.Empty;
			return ConvertToString(value, 2);
		}

		/// <summary>
		/// Only the one-argument overload checks for NaN; this one formats whatever value it is
		/// given.
		/// </summary>
		public static string ConvertToString(double value, int decimalPlaces)
		{
			return value.ToString("f" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		public static double ParseDouble(string value)
		{
			if (value.Length == 0)
				return double.NaN;
			return double.Parse(value, CultureInfo.InvariantCulture);
		}

		public static string ConvertToString(decimal value)
		{
			return ConvertToString(value, 2);
		}

		public static string ConvertToString(decimal value, int decimalPlaces)
		{
			return value.ToString("f" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Unlike ParseFloat and ParseDouble, an empty string gets no special case here.
		/// </summary>
		public static decimal ParseDecimal(this string value)
		{
			return decimal.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}
