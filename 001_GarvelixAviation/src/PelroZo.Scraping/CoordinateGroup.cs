/*
 * Wraps one closed run of coordinate matches and the span of text it covers, from the first match
 * to the end of the last. For the first group, the start moves back to a CIRCLE keyword found
 * earlier in the text.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Scraping
{
	internal struct CoordinateGroup
	{
		public CoordinateScrapingMatch[] CoordinateMatches;
		public int Start;
		public int Length;

		public CoordinateGroup(string originalText, CoordinateScrapingMatch[] coordinateMatches, bool firstGroup)
		{
			CoordinateMatches = coordinateMatches;

			this.Start = coordinateMatches[0].Index;
			if (firstGroup)
			{
				int circleIndex = originalText.Substring(0, coordinateMatches[0].Index).IndexOf("CIRCLE", StringComparison.InvariantCultureIgnoreCase);
				if (circleIndex != -1)
				{
					this.Start = circleIndex;
				}
			}
			CoordinateScrapingMatch last = coordinateMatches[coordinateMatches.Length - 1];
			this.Length = last.Index + last.Length - this.Start;
		}

		public EarthPosition[] ProducePositions()
		{
			return ScrapingUtilities.ConvertCoordinateMatches(CoordinateMatches);
		}

		public string GetTextBefore(string originalText, int matchIndex)
		{
			// matchIndex must be 1 or more; returns the text between the previous match's end and
			// this match's start.
			int start = CoordinateMatches[matchIndex - 1].Index + CoordinateMatches[matchIndex - 1].Length;
			return originalText.Substring(start, CoordinateMatches[matchIndex].Index - start);
		}
	}
}
