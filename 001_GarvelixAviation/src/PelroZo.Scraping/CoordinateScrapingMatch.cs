using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Scraping
{
	internal struct CoordinateScrapingMatch
	{
		public EarthPosition Position;
		public int Index;
		public int Length;

		public CoordinateScrapingMatch(EarthPosition position, int index, int length)
		{
			this.Position = position;
			this.Index = index;
			this.Length = length;
		}

		/// <summary>
		/// Checks whether the match is inside brackets.
		/// If so, returns the bracketed text either side of it.
		/// </summary>
		public bool IsBracketed(
			string originalText, out string leftText, out string rightText)
		{
			leftText = null;
			rightText = null;
			int lastBracketStartIndex = originalText.LastIndexOf(
				'(', this.Index);
			// The backward searches start at Index itself, so only brackets at or before the match
			// start count.
			if (lastBracketStartIndex == -1)
			{
				return false;
			}
			int lastBracketEndIndex = originalText.LastIndexOf(
				')', this.Index);
			// A ')' after the last '(' means that bracket closed before the match, so the match is
			// not enclosed.
			if (lastBracketEndIndex != -1 &&
				lastBracketEndIndex > lastBracketStartIndex)
			{
				return false;
			}
			// The closing bracket is searched from the end of the match. Both returned texts
			// exclude the brackets and the match itself.
			int nextBracketEndIndex = originalText.IndexOf(
				')', this.Index + this.Length);
			if (nextBracketEndIndex == -1)
			{
				return false;
			}
			// The match is enclosed by an open bracket before it and a close
			// bracket after it
			leftText = originalText.Substring(
				lastBracketStartIndex + 1, this.Index - lastBracketStartIndex - 1);
			rightText = originalText.Substring(
				this.Index + this.Length, nextBracketEndIndex - this.Index - this.Length);
			return true;
		}

		public override string ToString()
		{
			return Position.ToPlainString();
		}
	}
}
