/*
 * Builds an airway from raw point-to-point segments, merging consecutive segments that share
 * minimum and maximum altitude, type and direction into one polyline section. FromRawSegments
 * turns the raw list into chained segments and rejects types it does not handle.
 * FromRawSegmentsDivided does the merging. The constructor gives each section a back-reference to
 * its airway.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
  public class Airway
  {
    public const int LABELTHRESHOLD = 1000000;

    private string identifier;
    private string creatorNote;
    private AirwaySection[] sections;

    public Airway(string identifier, string creatorNote, AirwaySection[] sections)
    {
      this.identifier = identifier;
      this.creatorNote = creatorNote;
      this.sections = sections;

      foreach (var airwaySection in sections)
      {
        airwaySection.Parent = this;
      }
    }

    public IReadOnlyList<AirwaySection> Sections => sections;

    /// <summary>
    /// Each entry's finish is set to the next entry's start, and the last entry is then removed. So
    /// N entries become N-1 segments, and the caller's list is changed in place. At least two
    /// entries are needed.
    /// </summary>
    public static Airway FromRawSegments(string identifier, string creatorNote, List<AirwayRawSegment> segments)
    {
      for (int i = 0; i < segments.Count - 1; i++)
      {
        segments[i].FinishPosition = segments[i + 1].StartPosition;
      }

      segments.RemoveAt(segments.Count - 1);

      // Only the first segment's type selects the path. Controlled-airspace classes and unlisted
      // types throw NotSupportedException.
      switch (segments[0].Type)
      {
        case AirwayType.ClassA:
        case AirwayType.ClassB:
        case AirwayType.ClassC:
        case AirwayType.ClassD:
        case AirwayType.ClassE:
        case AirwayType.ClassETmz:
          throw new NotSupportedException();
        case AirwayType.HeliRoute:
        case AirwayType.VfrRoute:
        case AirwayType.AtsRoute:
        case AirwayType.MilitaryRoute:
        case AirwayType.GaforRoute:
        case AirwayType.PassRoute:
          return FromRawSegmentsDivided(identifier, creatorNote, segments);
      }

      throw new NotSupportedException();
    }

    public static Airway FromRawSegmentsDivided(string identifier, string creatorNote, List<AirwayRawSegment> segments)
    {
      var sections = new List<AirwaySection>();

      // We can only build into the same section if the minimum/maximum altitudes are the same as well as the
      // type and direction for the airway.

      var minimum = VerticalPosition.Invalid;
      var maximum = VerticalPosition.Invalid;
      var type = AirwayType.Unknown;
      var direction = AirwayDirection.Unidirectional;

      var sectionPositions = new List<EarthPosition>();

      for (int i = 0; i < segments.Count; i++)
      {
        if (segments[i].MinimumAltitude != minimum || 
            segments[i].MaximumAltitude != maximum || 
            segments[i].Type != type || 
            segments[i].Direction != direction)
        {
          // We need to break the section here

          if (sectionPositions.Count != 0)
          {
            // Save current section

            sectionPositions.Add(segments[i].StartPosition);
            sections.Add(new AirwaySection(
              new PolylineGeometry(sectionPositions.ToArray()),
              minimum, 
              maximum, 
              AirwayRawSegment.PackData(1.0f, 1.0f, type, direction)));

            sectionPositions.Clear();
          }

          minimum = segments[i].MinimumAltitude;
          maximum = segments[i].MaximumAltitude;
          type = segments[i].Type;
          direction = segments[i].Direction;
        }

        // Append to current section

        sectionPositions.Add(segments[i].StartPosition);
      }

      // After the loop, the last segment's finish closes the open section.
      sectionPositions.Add(segments[segments.Count - 1].FinishPosition);
      sections.Add(new AirwaySection(
        new PolylineGeometry(sectionPositions.ToArray()),
        minimum, 
        maximum, 
        AirwayRawSegment.PackData(1.0f, 1.0f, type, direction)));

      return new Airway(identifier, creatorNote, sections.ToArray());
    }

    public override string ToString()
    {
      return Identifier;
    }

    public string Identifier => identifier;

    public string CreatorNote => creatorNote;
  }
}
