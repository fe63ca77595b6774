using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// The NOTAMs of one FIR, as briefed at a given time.
    /// </summary>
    public class FirBriefing
    {
        private IcaoEntity fir;
        private DateTime validAt;
        private List<Notam> notams;

        public FirBriefing(IcaoEntity fir, DateTime validAt)
        {
            this.fir = fir;
            this.validAt = validAt;
            // Starts equal to validAt. Briefings read from streams without this field keep that
            // value.
            LastDatabaseChanged = validAt;
            notams = new List<Notam>();
        }

        /// <summary>
        /// Gets the FIR the briefing is for.
        /// </summary>
        public IcaoEntity Fir
        {
            get { return fir; }
        }

        /// <summary>
        /// Gets the time (UTC) at which the briefing was valid; a newer briefing for the same FIR replaces an older one.
        /// </summary>
        public DateTime ValidAt
        {
            get { return validAt; }
        }

        /// <summary>
        /// Gets or sets the time (UTC) at which the NOTAM database last changed the briefing.
        /// </summary>
        public DateTime LastDatabaseChanged { get; set; }

        /// <summary>
        /// Gets the NOTAMs of the briefing.
        /// </summary>
        public List<Notam> Notams
        {
            // Returns the live list, not a copy. NotamManager.Deserialize fills it directly with
            // AddRange.
            get { return notams; }
        }
    }
}
