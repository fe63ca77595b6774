/*
 * Holds one FIR briefing per FIR and filters their NOTAMs against the current mapping options. It
 * turns the NOTAMs that pass into airspace entities on the map data manager, remembers which
 * NOTAMs the user hid, and reads and writes all of this as a binary stream. Adding or removing a
 * briefing, loading saved state or changing the options leads to FilterNotams, which rebuilds
 * filteredNotams and then calls BuildMappedNotams. That call swaps the previously mapped entities
 * for new ones. Only the cache of implicit representations and the code that walks it are guarded
 * by the lock; the briefing list and the hidden records are used without it.
 */
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using System;
using System.Collections.Generic;
using System.IO;

namespace Garvelix.Aviation.Managers
{
    public class NotamManager
    {
        private MapDataManager mapData;
        private NotamMappingOptions mappingOptions;
        private AirspaceAlterationsManager alterationsManager;
        /// <summary>
        /// Add keeps at most one briefing per FIR: the one with the latest ValidAt.
        /// </summary>
        private List<FirBriefing> firBriefings;
        /// <summary>
        /// The entities currently added to the map data manager; it is null until the first build
        /// and is removed from the map before each rebuild.
        /// </summary>
        private IReadOnlyList<AirspaceEntity> mappedEntityList;
        /// <summary>
        /// Replaced as a whole by FilterNotams, never changed in place.
        /// </summary>
        private IReadOnlyList<Notam> filteredNotams;
        /// <summary>
        /// Cache of representations derived from the NOTAM text, keyed by NOTAM and used only when
        /// a NOTAM has no OverrideRepresentation.
        /// </summary>
        private Dictionary<Notam, NotamRepresentation> implicitRepresentations;
        private object sync;

        public NotamManager(MapDataManager mapData, AirspaceAlterationsManager alterationsManager)
        {
            this.mapData = mapData;
            this.alterationsManager = alterationsManager;
            firBriefings = new List<FirBriefing>();
            filteredNotams = new List<Notam>();
            // The field is declared further down the class, next to IsNotamHidden.
            hiddenNotams = new Dictionary<NotamIdentifier, HiddenNotamRecord>();
            implicitRepresentations = new Dictionary<Notam, NotamRepresentation>();
            sync = new object();

            mappingOptions = new NotamMappingOptions();
            // Any options change refilters everything and raises NotamsChanged.
            mappingOptions.OptionsChanged += OnMappingOptionsChanged;
        }

        public event EventHandler NotamHidingChanged;
        protected virtual void OnNotamHidingChanged(EventArgs e)
        {
            if (NotamHidingChanged != null) NotamHidingChanged(this, e);
        }

        /// <summary>
        /// Reads a stream written by Serialize into a SerializedNotamState without touching the
        /// manager; the state is applied afterwards with LoadSerializedState.
        /// </summary>
        public SerializedNotamState Deserialize(Stream stream, DateTime minimumValidDate)
        {
            List<FirBriefing> firBriefings = new List<FirBriefing>();
            BinaryReader reader = new BinaryReader(stream);

            // A negative first integer is the negated format version, followed by the briefing
            // count; a non-negative one is the briefing count itself, in the older layout without
            // LastDatabaseChanged.
            int count = reader.ReadInt32();
            bool withLastDatabaseChanged = false;
            int minor = 0;
            // For example, Serialize with version 3 writes -3, so minor becomes 3 and each
            // briefing carries a second timestamp.
            if (count < 0)
            {
                minor = -count;
                count = reader.ReadInt32();
                withLastDatabaseChanged = true;
            }

            for (int i = 0; i < count; ++i)
            {
                IcaoEntity fir = IcaoEntity.GetIcaoEntity(reader.ReadString());
                // Timestamps are stored as Windows file times in UTC.
                DateTime validAt = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);
                DateTime lastDatabaseChanged = validAt;
                if (withLastDatabaseChanged) lastDatabaseChanged = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);
                // The byte length of the NOTAM section that follows (its count plus its NOTAMs),
                // which lets an outdated briefing be skipped without parsing it.
                int sectionSize = reader.ReadInt32();

                if (validAt >= minimumValidDate)
                {
                    int notamCount = reader.ReadInt32();
                    Notam[] notams = new Notam[notamCount];
                    for (int j = 0; j < notamCount; ++j) notams[j] = Notam.Deserialize(reader, minor);

                    FirBriefing firBriefing = new FirBriefing(fir, validAt);
                    firBriefing.Notams.AddRange(notams);
                    foreach (Notam n in notams) n.ParentBriefing = firBriefing;
                    firBriefing.LastDatabaseChanged = lastDatabaseChanged;

                    firBriefings.Add(firBriefing);
                }
                else
                {
                    // Skipping relies on Seek, so the stream must be seekable.
                    stream.Seek(sectionSize, SeekOrigin.Current);
                }
            }

            // In format version 2 the briefings are read but dropped; only the hidden-NOTAM data
            // after them is returned.
            if (minor == 2) firBriefings.Clear();

            List<Notam> hiddenNotamLegacy = new List<Notam>();
            List<KeyValuePair<NotamIdentifier, HiddenNotamRecord>> hiddenNotams = new List<KeyValuePair<NotamIdentifier, HiddenNotamRecord>>();
            // Older streams may end after the briefings, so the hidden-NOTAM trailer is optional.
            if (stream.Position < stream.Length)
            {
                int cnt = reader.ReadInt32();
                hiddenNotamLegacy.Capacity = cnt;
                // Legacy hidden NOTAMs are always read with format 1, whatever the stream version.
                for (int i = 0; i < cnt; ++i) hiddenNotamLegacy.Add(Notam.Deserialize(reader, 1));

                if (minor >= 3)
                {
                    cnt = reader.ReadInt32();
                    hiddenNotams.Capacity = cnt;
                    for (int i = 0; i < cnt; ++i)
                    {
                        NotamIdentifier identifier = NotamIdentifier.Deserialize(reader);
                        // The source FIR is stored as three bytes.
                        IcaoEntity fir = IcaoEntity.FromBytes(reader.ReadBytes(3), 0);
                        DateTime effective = DateTime.FromFileTimeUtc(reader.ReadInt64());

                        hiddenNotams.Add(new KeyValuePair<NotamIdentifier, HiddenNotamRecord>(identifier, new HiddenNotamRecord() { Identifier = identifier, SourceFirBriefing = fir, Effective = effective }));
                    }
                }
            }

            return new SerializedNotamState(firBriefings.ToArray(), hiddenNotamLegacy.ToArray(), hiddenNotams.ToArray());
        }

        public static readonly int CURRENTVERSION = 3;

        /// <summary>
        /// Writes the current briefings in the layout Deserialize expects: the negated version,
        /// then each briefing's FIR, ValidAt, LastDatabaseChanged and a length-prefixed NOTAM
        /// section. Each section is built in a separate memory stream first so that its length can
        /// be written before it.
        /// </summary>
        public void Serialize(Stream stream, int version)
        {
            List<FirBriefing> relevantFirBriefings = new List<FirBriefing>(GetPackages());

            BinaryWriter writer = new BinaryWriter(stream);

            writer.Write(-version);
            writer.Write(relevantFirBriefings.Count);

            foreach (FirBriefing fb in relevantFirBriefings)
            {
                writer.Write(fb.Fir.Identifier);
                writer.Write(fb.ValidAt.ToFileTimeUtc());
                writer.Write(fb.LastDatabaseChanged.ToFileTimeUtc());

                byte[] buffer;
                using (MemoryStream notamStream = new MemoryStream())
                {
                    BinaryWriter notamWriter = new BinaryWriter(notamStream);
                    notamWriter.Write(fb.Notams.Count);
                    foreach (Notam n in fb.Notams) n.Serialize(notamWriter, version);
                    buffer = notamStream.ToArray();
                }
                writer.Write(buffer.Length);
                writer.Write(buffer);
            }

            // An empty legacy hidden-NOTAM list; hidden NOTAMs are written only as the identifier
            // records below.
            writer.Write((int)0);

            // Must match the minor >= 3 check in Deserialize, which reads these records only from
            // version 3 onward.
            if (version >= 3)
            {
                writer.Write(hiddenNotams.Count);
                foreach (KeyValuePair<NotamIdentifier, HiddenNotamRecord> hnp in hiddenNotams)
                {
                    hnp.Key.Serialize(writer);
                    // Deserialize reads this value back with ReadBytes(3).
                    writer.Write(hnp.Value.SourceFirBriefing.ToBytes());
                    writer.Write(hnp.Value.Effective.ToFileTimeUtc());
                }
            }
        }

        private Dictionary<NotamIdentifier, HiddenNotamRecord> hiddenNotams;
        /// <summary>
        /// A NOTAM counts as hidden only if it has a non-empty identifier, a record exists for it
        /// and the recorded effective date equals its own. A NOTAM reissued under the same
        /// identifier with a new effective date therefore shows again.
        /// </summary>
        public bool IsNotamHidden(Notam notam)
        {
            NotamIdentifier identifier = notam.Identifier;
            HiddenNotamRecord record;
            if (identifier.IsEmpty == false && hiddenNotams.TryGetValue(notam.Identifier, out record))
                if (record.Effective == notam.EffectiveDate) return true;

            return false;
        }
        public void HideNotam(Notam notam)
        {
            // Only NOTAMs with an identifier and a parent briefing get a record; for others the
            // map is still rebuilt and the event raised, but nothing is stored.
            if (IsNotamHidden(notam) == false)
            {
                if (notam.Identifier.IsEmpty == false && notam.ParentBriefing != null)
                {
                    HiddenNotamRecord record = new HiddenNotamRecord();
                    record.Identifier = notam.Identifier;
                    record.Effective = notam.EffectiveDate;
                    record.SourceFirBriefing = notam.ParentBriefing.Fir;
                    // The indexer replaces any older record for the same identifier, for example
                    // one kept for an earlier effective date.
                    hiddenNotams[notam.Identifier] = record;
                }

                // The map is rebuilt only when this NOTAM could have produced map entities: either
                // it has an airspace override or it passes the general mapping filters.
                if (notam.OverrideRepresentation is NotamAirspaceRepresentation ||
                    NotamPassesGeneralMappingFilters(notam))
                    BuildMappedNotams();

                // Read by ShowSwipeRightHint.
                mappingOptions.LastNotamHideDate = DateTime.UtcNow;

                OnNotamHidingChanged(EventArgs.Empty);
            }
        }

        public void UnhideNotam(Notam notam)
        {
            if (IsNotamHidden(notam))
            {
                // The rebuild condition below mirrors HideNotam.
                if (notam.Identifier.IsEmpty == false && hiddenNotams.ContainsKey(notam.Identifier))
                    hiddenNotams.Remove(notam.Identifier);

                if (notam.OverrideRepresentation is NotamAirspaceRepresentation ||
                    NotamPassesGeneralMappingFilters(notam))
                    BuildMappedNotams();

                OnNotamHidingChanged(EventArgs.Empty);
            }
        }

        public void UnhideAllNotams()
        {
            // Nothing happens when no NOTAM is hidden.
            if (hiddenNotams.Count == 0) return;
            hiddenNotams.Clear();
            BuildMappedNotams();
            // MinValue makes ShowSwipeRightHint true again.
            mappingOptions.LastNotamHideDate = DateTime.MinValue;
            OnNotamHidingChanged(EventArgs.Empty);

        }

        private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            FilterNotams();
            OnNotamsChanged(EventArgs.Empty);
        }

        public event EventHandler NotamsChanged;

        /// <summary>
        /// Is this NOTAM "large" by our perspective, such that showing it on the map would make it usually useless?
        /// </summary>
        public bool NotamPassesSizeMappingFilters(Notam notam)
        {
            // By default; all reolutions of Traffic Restricted Area; Warning Area; and NOTAMs that include GeographicalNotamRepresentation objects (because we are assuming those were manually reviewed)
            return notam.Radius <= mappingOptions.MaximumRadius ||
                IsNotamTra(notam) ||
                GetOrCreateRepresentation(notam) is NotamGraphicalRepresentation ||
                (notam.Code1 == "WE" && notam.Code2 == "LW");
        }

        /// <summary>
        /// Rejects NOTAMs whose map display would only repeat permanent airspace. RD, AT, AC and AE
        /// NOTAMs with subject TT are rejected unless their representation is an alternate
        /// geometry. AT and AC NOTAMs with subject CA are rejected when item E mentions operating
        /// hours in any of the listed phrases, compared case-insensitively.
        /// </summary>
        public bool NotamPassesLastMinuteMappingFilters(Notam notam)
        {
            // Calling this may create and cache the representation as a side effect.
            NotamRepresentation representation = GetOrCreateRepresentation(notam);

            // Hide main airspace notams and NOTAMs that only include a schedule in their text:
            if (notam.Code1 == "RD" || notam.Code1 == "AT" || notam.Code1 == "AC" || notam.Code1 == "AE")
                if (notam.Code2 == "TT")
                    if (representation is NotamAlternateGeometryRepresentation == false)
                        return false;

            if (notam.Code1 == "AT" || notam.Code1 == "AC")
            {
                if (notam.Code2 == "CA")
                {
                    if (notam.ItemE.IndexOf("HOURS OF ACTIVATION", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                        notam.ItemE.IndexOf("HOURS OF SERVICE", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                        notam.ItemE.IndexOf("HOURS OF ACTIVITY", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                        notam.ItemE.IndexOf("HOURS:", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                        notam.ItemE.IndexOf("HOURS OF OPS", StringComparison.InvariantCultureIgnoreCase) != -1)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Does this NOTAM contain interesting information that should be ivestigated?
        /// </summary>
        public bool NotamPassesGeneralMappingFilters(Notam notam)
        {
            // Only aerodrome, en-route, directional en-route and navigation scopes can be mapped.
            // The checks that follow reject by subject code, and indexing Code1[0] expects Code1
            // to be non-empty.
            NotamScope2 scope2 = notam.Scope2;
            if (scope2 != NotamScope2.Aerodrome &&
                scope2 != NotamScope2.Enroute &&
                scope2 != NotamScope2.DirectionalEnroute &&
                scope2 != NotamScope2.Navigation) return false;

            // Just Notam-X things
            if (notam.Radius == 999d) return false;

            // XX subjects are rejected only for these six Code1 values; for any other Code1 an XX
            // subject passes this check.
            if (notam.Code2 == "XX")
            {
                if (notam.Code1 == "AF") return false;
                if (notam.Code1 == "AE") return false;
                if (notam.Code1 == "AC") return false;
                if (notam.Code1 == "RD") return false;
                if (notam.Code1 == "RP") return false;
                if (notam.Code1 == "RR") return false;
            }

            // Just things about checklists
            if (notam.Code2 == "AH") return false;

            // Just fuel availability notices
            if (notam.Code1[0] == 'C') return false;
            // Just PPR notices
            if (notam.Code1[0] == 'P') return false;
            // Airline notams
            if (notam.Code1[0] == 'S') return false;
            // Navigation notams
            if (notam.Code1[0] == 'N') return false;
            // Airspace organisation notams
            if (notam.Code1[0] == 'G') return false;

            // Checklist notam:
            if (notam.Code1 == "AN" && notam.Code2 == "CH") return false;

            // AR with LC is rejected.
            if (notam.Code1 == "AR" && notam.Code2 == "LC") return false;

            // Just checklist notams
            if (notam.Code1 == "AA" && notam.Code2 == "CH") return false;

            // Just lighting notam:
            if (notam.Code1 == "AT" && notam.Code2 == "LT") return false;

            // Just obstacle lighting
            if (notam.Code1 == "OL") return false;

            return true;
        }

        /// <summary>
        /// True only for Code1 RT combined with Code2 CA, AK, AL or AO; RT with CH, or with any
        /// other code, is false.
        /// </summary>
        public static bool IsNotamTra(Notam notam)
        {
            if (notam.Code1 != "RT") return false;

            switch (notam.Code2)
            {
                // Traffic restricted area:
                case "CA": return true;

                // Warning area:
                case "AK":
                case "AL":
                case "AO": return true;

                // Airspace reservation TRA Checklist notam:
                case "CH": return false;
            }

            return false;
        }

        /// <summary>
        /// Does this NOTAM contain relevant information for this user according to the general criteria, without regard to if it should be mapped?
        /// </summary>
        public bool NotamPassesGeneralFilters(Notam notam)
        {
            // A NOTAM marked for both IFR and VFR passes if either option is on. The date window
            // keeps NOTAMs that start before MaxDate and end at or after MinDate; one with an
            // estimated end is never dropped for its end date. With a window from 14:00 today to
            // 23:59 tomorrow, a NOTAM that ended yesterday fails unless its end is estimated.
            bool vfrCheck = (mappingOptions.Vfr && (notam.Traffic2 == NotamTraffic2.IfrVfr || notam.Traffic2 == NotamTraffic2.Vfr)) ||
                            (mappingOptions.Ifr && (notam.Traffic2 == NotamTraffic2.Ifr || notam.Traffic2 == NotamTraffic2.IfrVfr));

            // Discard stuff that is in effect before our window or too far in the future
            bool dateCheck = notam.EffectiveDate < mappingOptions.MaxDate &&
                             (notam.UntilDate >= mappingOptions.MinDate || notam.UntilEstimated == true);

            // Unset and checklist scopes are always excluded.
            bool purposeCheck = notam.Scope2 != NotamScope2.Unset &&
                                notam.Scope2 != NotamScope2.Checklist;

            bool traCheck = true;

            return vfrCheck && dateCheck && purposeCheck && traCheck;
        }

        /// <summary>
        /// All the NOTAMs from our essential FIRs that passed our general filtering!
        /// </summary>
        public IEnumerable<Notam> AllNotams
        {
            // Lazily walks every briefing's NOTAMs in briefing order, with no filtering; it
            // enumerates the live list, so adding or removing a briefing during enumeration
            // throws.
            get
            {
                foreach (FirBriefing firBriefing in firBriefings)
                    foreach (Notam notam in firBriefing.Notams)
                        yield return notam;
            }
        }

        /// <summary>
        /// A new list is assigned, so anyone still holding the old FilteredNotams keeps the earlier
        /// snapshot.
        /// </summary>
        private void FilterNotams()
        {
            List<Notam> result = new List<Notam>();

            foreach (FirBriefing firBriefing in firBriefings)
                foreach (Notam notam in firBriefing.Notams)
                    if (NotamPassesGeneralFilters(notam))
                        result.Add(notam);

            filteredNotams = result;
            BuildMappedNotams();
        }

        /// <summary>
        /// Removes the previously mapped entities before adding the new ones, so the map never
        /// keeps entities from two builds. Hidden NOTAMs are skipped. An airspace override
        /// contributes all of its airspace, and any other NOTAM gets a default-geometry entity if
        /// it passes the general mapping filters. The size and last-minute filters are not applied
        /// here.
        /// </summary>
        private void BuildMappedNotams()
        {
            if (mappedEntityList != null)
                mapData.RemoveEntitiesCore(mappedEntityList);

            List<AirspaceEntity> resultList = new List<AirspaceEntity>(filteredNotams.Count);
            // Used as a set of identifiers already placed; the first NOTAM in filteredNotams order
            // wins for each identifier.
            Dictionary<NotamIdentifier, bool> done = new Dictionary<NotamIdentifier, bool>();
            foreach (Notam notam in filteredNotams)
            {
                if (IsNotamHidden(notam)) continue;

                // If this NOTAM has an alternate identifier appear multiple times, place only one version
                if (notam.Identifier.IsEmpty == false && done.ContainsKey(notam.Identifier)) continue;

                if (notam.OverrideRepresentation is NotamAirspaceRepresentation airspaceRepresentation)
                {
                    resultList.AddRange(airspaceRepresentation.Airspace);
                    if (notam.Identifier.IsEmpty == false) done[notam.Identifier] = true;
                }
                else if (NotamPassesGeneralMappingFilters(notam))
                {
                    resultList.Add(NotamDefaultAirspace.CreateWithDefaultGeometry(notam, this));
                    if (notam.Identifier.IsEmpty == false) done[notam.Identifier] = true;
                }
            }

            mappedEntityList = resultList;
            mapData.AddEntitiesWithEvent(mappedEntityList);
        }

        protected virtual void OnNotamsChanged(EventArgs e)
        {
            if (NotamsChanged != null) NotamsChanged(this, e);
        }

        /// <summary>
        /// True while the timestamp is less than 24 hours old.
        /// </summary>
        public static bool IsTimestampStillValid(DateTime timestamp)
        {
            return (DateTime.UtcNow - timestamp).TotalHours < 24d;
        }

        /// <summary>
        /// Adds a five-minute grace period: with a 30-minute refresh rate, a timestamp becomes
        /// eligible at 35 minutes.
        /// </summary>
        public static bool IsTimestampEligibleForRefresh(DateTime timestamp, int refreshRateMinutes)
        {
            return (DateTime.UtcNow - timestamp).TotalMinutes >= refreshRateMinutes + 5;
        }

        /// <summary>
        /// Linear search; returns null if no briefing exists for the FIR.
        /// </summary>
        public FirBriefing GetPackageForFir(IcaoEntity fir)
        {
            foreach (FirBriefing firBriefing in firBriefings)
                if (firBriefing.Fir == fir) return firBriefing;

            return null;
        }

        /// <summary>
        /// Returns a copy, so callers such as Add can remove briefings while iterating over it.
        /// </summary>
        public IEnumerable<FirBriefing> GetPackages()
        {
            return firBriefings.ToArray();
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a briefing not held here. Under the lock it drops
        /// each NOTAM's cached representation and reports every airspace referenced by its override
        /// or cached representation to the alterations manager. It then refilters, which rebuilds
        /// the map, and detaches the NOTAMs.
        /// </summary>
        public void Remove(FirBriefing package)
        {
            if (firBriefings.Contains(package) == false) throw new ArgumentOutOfRangeException();

            lock (sync)
            {
                foreach (Notam notam in package.Notams)
                {
                    NotamRepresentation representation;
                    if (implicitRepresentations.TryGetValue(notam, out representation))
                        implicitRepresentations.Remove(notam);

                    NotamReferenceToExistingAirspace reference = notam.OverrideRepresentation as NotamReferenceToExistingAirspace;
                    if (reference != null)
                        if (reference.Airspaces != null)
                            foreach (AirspaceEntity e in reference.Airspaces)
                                alterationsManager.NotifyNotamAlterationRemoved(e, notam);

                    // Uses the cached representation captured by TryGetValue before it was
                    // removed; when no entry existed it is null, so nothing is reported.
                    reference = representation as NotamReferenceToExistingAirspace;
                    if (reference != null)
                        if (reference.Airspaces != null)
                            foreach (AirspaceEntity e in reference.Airspaces)
                                alterationsManager.NotifyNotamAlterationRemoved(e, notam);
                }
            }

            firBriefings.Remove(package);
            FilterNotams();

            // Detached only after FilterNotams, so the rebuild still sees the manager link.
            foreach (Notam notam in package.Notams) notam.manager = null;

            // Add suppresses this event while it replaces a briefing, so a replacement raises
            // NotamsChanged only once.
            if (suspendEvents == false) OnNotamsChanged(EventArgs.Empty);
        }

        private bool suspendEvents;
        /// <summary>
        /// Set by LoadSerializedState so that Add skips its own filtering and event until all
        /// briefings are in.
        /// </summary>
        private bool loadingSerializedState;
        /// <summary>
        /// A new briefing is ignored when the same FIR already has one that is as new or newer
        /// (equal ValidAt included). Otherwise the old one is removed, which refilters once, and
        /// the new one is attached. Hidden records for that FIR are then pruned against the new
        /// NOTAMs.
        /// </summary>
        public void Add(FirBriefing package)
        {
            foreach (FirBriefing fb in GetPackages())
            {
                if (fb.Fir == package.Fir)
                {
                    if (fb.ValidAt >= package.ValidAt) return;
                    suspendEvents = true;
                    try
                    {
                        Remove(fb);
                    }
                    finally
                    {
                        suspendEvents = false;
                    }
                }
            }

            foreach (Notam notam in package.Notams)
                notam.manager = this;
            foreach (Notam notam in package.Notams) notam.ParentBriefing = package;

            firBriefings.Add(package);
            RemoveHiddenNotamsBasedOnNewBriefing(package);

            if (loadingSerializedState == false)
            {
                FilterNotams();
                OnNotamsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps a hidden record from this FIR only if the new briefing still has a NOTAM with the
        /// same identifier and effective date; records from other FIRs are untouched. Keys are
        /// collected first because the dictionary cannot change while it is being enumerated.
        /// </summary>
        private void RemoveHiddenNotamsBasedOnNewBriefing(FirBriefing package)
        {
            List<NotamIdentifier> remove = new List<NotamIdentifier>();
            foreach (KeyValuePair<NotamIdentifier, HiddenNotamRecord> p in hiddenNotams)
            {
                if (p.Value.SourceFirBriefing == package.Fir)
                {
                    bool found = false;
                    foreach (Notam notam in package.Notams)
                    {
                        if (notam.Identifier.IsEmpty == false && notam.Identifier == p.Key && notam.EffectiveDate == p.Value.Effective)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found == false) remove.Add(p.Key);
                }
            }

            foreach (NotamIdentifier i in remove)
                hiddenNotams.Remove(i);
        }

        /// <summary>
        /// Should be called whenever any non-NOTAM airspace changed as well.
        /// </summary>
        internal void NotifyAirspaceChanged()
        {
            // Invalidates every reference-to-airspace representation, both cached and override,
            // and drops cached alternate geometries clipped to FIRs so they are rebuilt on the
            // next GetOrCreateRepresentation. The mapped entities are not rebuilt here.
            lock (sync)
            {
                List<Notam> remove = new List<Notam>();

                foreach (NotamRepresentation representation in implicitRepresentations.Values)
                {
                    NotamReferenceToExistingAirspace reference = representation as NotamReferenceToExistingAirspace;
                    if (reference != null)
                        reference.Invalidate();

                    NotamAlternateGeometryRepresentation alternateGeometry = representation as NotamAlternateGeometryRepresentation;
                    if (alternateGeometry != null)
                        if (alternateGeometry.ClippedToFirs)
                            remove.Add(representation.Notam);
                }

                // Removal happens after the loop, since the cache cannot change while its values
                // are being enumerated.
                foreach (Notam notam in remove)
                    implicitRepresentations.Remove(notam);

                foreach (FirBriefing firBriefing in firBriefings)
                    foreach (Notam notam in firBriefing.Notams)
                    {
                        NotamReferenceToExistingAirspace reference = notam.OverrideRepresentation as NotamReferenceToExistingAirspace;
                        if (reference != null) reference.Invalidate();
                    }
            }
        }

        /// <summary>
        /// Applied if no NOTAM representation is set from a package. This includes mandatory NOTAMs like PSN notifications.
        /// </summary>
        public void SetRepresentation(Notam notam, NotamRepresentation representation)
        {
            // Has no visible effect for a NOTAM with an OverrideRepresentation, because
            // GetOrCreateRepresentation returns that first.
            lock (sync)
            { implicitRepresentations[notam] = representation; }
        }

        /// <summary>
        /// Looks up the override first, then the cache, and only then parses the NOTAM. If parsing
        /// throws, null is returned and nothing is cached, so the next call tries again. The
        /// coordinate count and the warnings from parsing are discarded.
        /// </summary>
        public NotamRepresentation GetOrCreateRepresentation(Notam notam)
        {
            lock (sync)
            {
                if (notam.OverrideRepresentation != null) return notam.OverrideRepresentation;

                NotamRepresentation cached;
                if (implicitRepresentations.TryGetValue(notam, out cached)) return cached;

                try
                {
                    int requireCoordinates;
                    string warnings;
                    cached = notam.CreateImplicitGraphicalRepresentation(out requireCoordinates, out warnings);
                    implicitRepresentations[notam] = cached;
                }
                catch
                {
                }

                return cached;
            }
        }

        /// <summary>
        /// Null until the first BuildMappedNotams.
        /// </summary>
        public IReadOnlyList<AirspaceEntity> GetCurrentMappedEntities()
        {
            return mappedEntityList;
        }

        public IReadOnlyList<Notam> FilteredNotams { get { return filteredNotams; } }

        public NotamMappingOptions MappingOptions
        {
            get { return mappingOptions; }
            // Rejects null and moves the change subscription to the new options; assigning new
            // options does not refilter by itself.
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (value != mappingOptions)
                {
                    if (mappingOptions != null) mappingOptions.OptionsChanged -= OnMappingOptionsChanged;
                    mappingOptions = value;
                    if (mappingOptions != null) mappingOptions.OptionsChanged += OnMappingOptionsChanged;
                }
            }
        }

        /// <summary>
        /// Counts all NOTAMs of all briefings, filtered or not.
        /// </summary>
        public int GetTotalNotamCount()
        {
            int result = 0;
            foreach (FirBriefing briefing in firBriefings) result += briefing.Notams.Count;
            return result;
        }

        /// <summary>
        /// Restores the hidden records before adding briefings, so that Add's pruning keeps only
        /// the records that still match. All briefings are added with per-Add filtering suppressed,
        /// followed by one refilter and one NotamsChanged. HiddenNotamLegacy is not used here.
        /// </summary>
        public void LoadSerializedState(SerializedNotamState state)
        {
            hiddenNotams.Clear();
            foreach (KeyValuePair<NotamIdentifier, HiddenNotamRecord> p in state.HiddenNotam)
                hiddenNotams[p.Key] = p.Value;

            loadingSerializedState = true;

            try
            {
                foreach (FirBriefing briefing in state.FirBriefings)
                    Add(briefing);
            }
            finally
            {
                loadingSerializedState = false;
            }

            FilterNotams();
            OnNotamsChanged(EventArgs.Empty);

            // The hiding event is raised only if any records survived the pruning.
            if (hiddenNotams.Count != 0) OnNotamHidingChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Only NOTAMs with a runway-reference override that applies to the given designator are
        /// returned, taken from the filtered airfield NOTAMs.
        /// </summary>
        public IEnumerable<Notam> GetFilteredRunwayNotams(IcaoEntity airfield, string runwayDesignator)
        {
            foreach (Notam notam in GetFilteredAirfieldNotams(airfield))
            {
                NotamRunwayReferenceRepresentation gotRunwayRef = notam.OverrideRepresentation as NotamRunwayReferenceRepresentation;

                // NOTAM applies to the requested runway
                if (gotRunwayRef != null && gotRunwayRef.AppliesTo(runwayDesignator))
                    yield return notam;
            }
        }

        /// <summary>
        /// Draws from FilteredNotams, so NOTAMs outside the current options never appear.
        /// </summary>
        public IEnumerable<Notam> GetFilteredAirfieldNotams(IcaoEntity airfield)
        {
            // NOTAM applies to this airfield (by formal addressee)
            foreach (Notam notam in FilteredNotams) if (notam.AppliesTo(airfield)) yield return notam;
        }
    }

    /// <summary>
    /// Carries state from Deserialize to LoadSerializedState; the hidden records are internal to
    /// the assembly.
    /// </summary>
    public class SerializedNotamState
    {
        public FirBriefing[] FirBriefings;
        public Notam[] HiddenNotamLegacy;
        internal KeyValuePair<NotamIdentifier, HiddenNotamRecord>[] HiddenNotam;

        internal SerializedNotamState(FirBriefing[] firBriefings, Notam[] hiddenNotamLegacy, KeyValuePair<NotamIdentifier, HiddenNotamRecord>[] hiddenNotam)
        {
            FirBriefings = firBriefings;
            HiddenNotamLegacy = hiddenNotamLegacy;
            HiddenNotam = hiddenNotam;
        }
    }
}
