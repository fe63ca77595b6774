namespace Garvelix.Aviation
{
	/// <summary>
	/// Interprets the fields of a NOTAM for display.
	/// </summary>
	public static class NotamInterpretation
	{
		/// <summary>
		/// Gets the subject of the NOTAM from the first character pair of its Q-code (ICAO NOTAM code), e.g. "Danger Area" for QRDCA, or "NOTAM" if unknown.
		/// </summary>
		public static string GetNotamSubject(Notam notam)
		{
			switch (notam.Code1)
			{
				case "AA": return "Minimum Altitude";
				case "AC": return "Control Zone";
				case "AD": return "ADIZ";
				case "AE": return "Control Area";
				case "AF": return "FIR";
				case "AN": return "RNAV Route";
				case "AR": return "ATS Route";
				case "AT": return "TMA";
				case "AU": return "UIR";
				case "AZ": return "ATZ";
				case "OB": return "Obstacle";
				case "OL": return "Obstacle Lights";
				case "RA": return "Airspace Reservation";
				case "RD": return "Danger Area";
				case "RM": return "Military Operating Area";
				case "RO": return "Overflight Restriction";
				case "RP": return "Prohibited Area";
				case "RR": return "Restricted Area";
				case "RT": return "Temporary Restricted Area";
				case "WA": return "Air Display";
				case "WB": return "Aerobatics";
				case "WC": return "Captive Balloon or Kite";
				case "WD": return "Explosives Demolition";
				case "WE": return "Exercises";
				case "WF": return "Air Refuelling";
				case "WG": return "Glider Flying";
				case "WH": return "Blasting";
				case "WJ": return "Banner Towing";
				case "WL": return "Free Balloon";
				case "WM": return "Firing";
				case "WP": return "Parachuting";
				case "WR": return "Hazardous Materials";
				case "WS": return "Gas Burning";
				case "WT": return "Mass Movement of Aircraft";
				case "WU": return "Unmanned Aircraft";
				case "WV": return "Formation Flight";
				case "WW": return "Volcanic Activity";
				case "WY": return "Aerial Survey";
				case "WZ": return "Model Flying";
				default: return "NOTAM";
			}
		}
	}
}
