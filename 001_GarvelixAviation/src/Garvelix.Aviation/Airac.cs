using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Performs calculations concerning the AIRAC data publication scheme.
	/// </summary>
	public static class Airac
	{
		/// <summary>
		/// Gets the start date of the AIRAC period the specified time falls into.
		/// </summary>
		/// <param name="epoch">The date to find the AIRAC period start date for. The time part is ignored.</param>
		/// <returns>The start date of the AIRAC period in which the specified date falls.</returns>
		public static DateTime GetAiracPeriodStartDate(DateTime epoch)
		{
			// First known AIRAC period start date
			DateTime airac = DateTime.SpecifyKind(new DateTime(2011, 3, 10), DateTimeKind.Utc);

			// Step forward until we're within the 28 day limit
			while (epoch >= airac.AddDays(28))
			{
				// Each step is one 28-day cycle, so a date 280 days after the reference start
				// takes 10 steps. DateTime comparison ignores Kind, so a local epoch is compared
				// as if it were UTC.
				airac = airac.AddDays(28);
			}

			// Step back for dates before it
			while (epoch < airac)
			{
				// Runs only for dates before the reference start; only one of the two loops ever
				// does any work.
				airac = airac.AddDays(-28);
			}

			return airac;
		}

		/// <summary>
		/// Gets the date of the end of the AIRAC period which the specified date falls into.
		/// </summary>
		/// <param name="epoch">The date to query about. The time part is ignored.</param>
		/// <returns>The date of the end of the AIRAC period in which the specified date falls.</returns>
		/// <remarks>
		/// This can be used to find the increment after the date that the specified date falls in
		/// by simply adding 28 days to the result.
		/// </remarks>
		public static DateTime GetAiracPeriodEndDate(DateTime epoch)
		{
			DateTime start = GetAiracPeriodStartDate(epoch);
			// Comparing with epoch.Date means any time on a cycle's first day counts as that day.
			if (start == epoch.Date)
			{
				// Oh, lucky, it actually starts today... in that case simply
				// return the current date.
				return start;
			}
			// Otherwise the end is the next cycle's start; for example, 10 days into a cycle gives
			// start + 28.
			return start.AddDays(28);
		}

		/// <summary>
		/// Gets the start date of the current AIRAC publication.
		/// </summary>
		public static DateTime CurrentPeriodStartDate { get { return GetAiracPeriodStartDate(DateTime.UtcNow); } }
	}
}
