/*
 * Carries the scraping options, with open-polygon warnings on by default, and collects the warning
 * text that the grouping code appends.
 */
using System;

namespace Garvelix.PelroZo.Scraping
{
	internal class ScrapingParameters
	{
		public ScrapingParameters()
		{
			WarnAboutOpenPolygons = true;
		}

		public bool AllowOpenPolygons { get; set; }
		public bool WarnAboutOpenPolygons { get; set; }
		public bool AllowAmbiguousBorderFollowDirections { get; set; }

		private string warnings;
		public string Warnings
		{
			get { return warnings; }
		}
		public bool HasWarnings
		{
			get { return warnings != null && warnings.Length != 0; }
		}
		public void AddWarning(string warning)
		{
			if (warnings == null || warnings.Length == 0)
			{
				warnings = warning;
				return;
			}
			// Warnings are joined by one space after trimming the text so far; when the text so
			// far is null or empty, it is replaced instead.
			warnings = warnings.Trim() + " " + warning;
		}
	}
}
