/*
 * Models one airspace record as a map geometry with a validated vertical extent, and derives
 * display text, chart labels, map layer, culling and radio details from its type and subtype.
 * Type, classification, activity and applicability live packed in one 32-bit field. SubType
 * strings refine the type: the Is* checks, FriendlyType and FriendlyName all test them before
 * falling back to the enum. Radio stations are filled in after construction, by
 * PopulateRadioService or CreateDefaultRadioStationFromRadioContact; until then RadioStations
 * reads as an empty array. FIR label positions come from an embedded text table that is parsed on
 * first use.
 */
using Garvelix.Mapping;
using System;
using Garvelix.Aviation.Managers;
using System.Collections.Generic;
using System.Globalization;

namespace Garvelix.Aviation
{
  public class AirspaceEntity : GeometryEntity
  {
    /// <summary>
    /// Scale limit in ShouldCull for winch launching, hang gliding, paragliding and aerobatics
    /// zones: a scale of 800000 exceeds it, so they are culled.
    /// </summary>
    public const int LABELTHRESHOLD = 750000;

    private string name;
    private VerticalGeometry verticalGeometry;
    /// <summary>
    /// Four byte-wide fields packed into one uint: Classification in bits 0-7, Type in bits 8-15,
    /// Active in bits 16-23 and Applicability in bits 24-31. Each enum value is cast to byte, so
    /// only its low 8 bits are kept.
    /// </summary>
    private uint flags;

    private RadioStation[] radioStations;

    public AirspaceEntity(AirspaceType type, AirspaceClassification classification, AirspaceActive active,
      AirspaceApplicability applicability, string name, string identifier, string subtype, string radioContact,
      string phoneContact, string notes, AreaGeometry geometry, VerticalGeometry verticalGeometry) : base(geometry)
    {
      // Both bounds must be set, or the constructor throws ArgumentException. Bottom is checked
      // before Top, and either failure raises the same message.
      if (verticalGeometry.Bottom == VerticalPosition.Invalid)
      {
        throw new ArgumentException("verticalGeometry");
      }

      if (verticalGeometry.Top == VerticalPosition.Invalid)
      {
        throw new ArgumentException("verticalGeometry");
      }

      this.name = name;
      this.verticalGeometry = verticalGeometry;
      Type = type;
      Classification = classification;
      Active = active;
      Applicability = applicability;
      Identifier = identifier;
      SubType = subtype;
      RadioContact = radioContact;
      PhoneContact = phoneContact;
      Notes = notes;

      // Starts empty rather than null, and the constructor takes no argument for it, so callers
      // set it afterwards.
      CreatorNote = string.Empty;
    }

    public override string Name => name;

    public new AreaGeometry Geometry => (AreaGeometry) base.Geometry;

    public VerticalGeometry VerticalGeometry
    {
      get => verticalGeometry;
      set => verticalGeometry = value;
    }

    public string Identifier { get; set; }

    public string SubType { get; private set; }

    public string RadioContact { get; set; }

    public string PhoneContact { get; set; }

    public string Notes { get; private set; }

    public string CreatorNote { get; set; }

    public AirspaceClassification Classification
    {
      get => (AirspaceClassification) (byte) flags;
      // Keeps the other three bytes by masking out only bits 0-7, then ORs in the new byte.
      private set => flags = (flags & 0xFFFFFF00) | (byte) value;
    }

    public AirspaceType Type
    {
      get => (AirspaceType) (byte) (flags >> 8);
      // Masks out bits 8-15 and ORs in the byte shifted left by 8. Type is read by nearly every
      // method below, so this layout must match the getter.
      private set => flags = (flags & 0xFFFF00FF) | ((uint)(byte)value << 8);
    }

    public AirspaceActive Active
    {
      get => (AirspaceActive) (byte) (flags >> 16);
      private set => flags = (flags & 0xFF00FFFF) | ((uint) (byte) value << 16);
    }

    public AirspaceApplicability Applicability
    {
      get => (AirspaceApplicability) (byte) (flags >> 24);
      // Mask 0xFFFFFF clears only the top byte, which then holds the applicability flags that
      // GetInformation tests one at a time.
      private set => flags = (flags & 0xFFFFFF) | ((uint) (byte) value << 24);
    }

    /// <summary>
    /// True only when all three tests pass: the type is Sporting, the geometry is a circle, and
    /// SubType is one of the four launching names. Matching is exact and case-sensitive.
    /// </summary>
    public bool IsWinchLaunching()
    {
      if (Type != AirspaceType.Sporting)
      {
        return false;
      }

      if (Geometry as CircleGeometry == null)
      {
        return false;
      }

      switch (SubType)
      {
        case "Glider Launching":
        case "Glider Winch Launching":
        case "Winch Cable":
        case "Winch Launching":
          return true;
      }

      return false;
    }

    /// <summary>
    /// Either the dedicated Parachuting type or a Sporting zone whose subtype names a dropzone.
    /// Unlike the winch check, no geometry test is made.
    /// </summary>
    public bool IsParachuteDropzone()
    {
      if (Type == AirspaceType.Parachuting)
      {
        return true;
      }

      if (Type == AirspaceType.Sporting && SubType == "Parachute Dropzone")
      {
        return true;
      }

      return false;
    }

    public bool IsParaGliding()
    {
      return Type == AirspaceType.Sporting && SubType == "Paragliding";
    }

    public bool IsHangGliding()
    {
      return Type == AirspaceType.Sporting && SubType == "Hang-Gliding";
    }

    /// <summary>
    /// The circle test runs before the type test, so non-circular aerobatics areas are never
    /// reported.
    /// </summary>
    public bool IsAerobatics()
    {
      if (Geometry as CircleGeometry == null)
      {
        return false;
      }

      return Type == AirspaceType.Sporting && SubType == "Aerobatics";
    }

    /// <summary>
    /// Builds a single station from RadioContact only when it ends in a ddd.ddd frequency. If the
    /// text does not match, radioStations is left as it was. Example: "ABCD: Approach 118.500"
    /// loses the part up to the colon and becomes "Approach 118.500". The last seven characters
    /// give frequency 118.500, parsed with invariant culture, and the trimmed rest gives callsign
    /// "Approach".
    /// </summary>
    public void CreateDefaultRadioStationFromRadioContact()
    {
      if (RadioContact != null && RadioContact.Length > 7)
      {
        var toParse = RadioContact;

        // If it starts with an identifier, parse that off
        if (toParse.IndexOf(':') != -1)
        {
          toParse.Substring(0, toParse.IndexOf(':'));
          toParse = toParse.Substring(toParse.IndexOf(':') + 1).Trim();
        }

        // The outer check demands more than 7 characters, but stripping the prefix can shorten the
        // text. Length is therefore checked again before any character is indexed from the end.
        if (toParse.Length >= 7 &&
            toParse[toParse.Length - 4] == '.' &&
            char.IsDigit(toParse, toParse.Length - 1) &&
            char.IsDigit(toParse, toParse.Length - 2) &&
            char.IsDigit(toParse, toParse.Length - 3) &&
            char.IsDigit(toParse, toParse.Length - 5) &&
            char.IsDigit(toParse, toParse.Length - 6) &&
            char.IsDigit(toParse, toParse.Length - 7))
        {
          var callsign = toParse.Substring(0, toParse.Length - 7).Trim();
          var frequency = decimal.Parse(toParse.Substring(toParse.Length - 7), CultureInfo.InvariantCulture);
          // Only the callsign and frequency are known, so the other station fields get empty
          // strings and NaN.
          radioStations = new RadioStation[] { new RadioStation(string.Empty, callsign, frequency, double.NaN, string.Empty) };
        }
      }
    }

    /// <summary>
    /// Replaces a null field with an empty array on first read, so callers can index and loop
    /// without null checks.
    /// </summary>
    public RadioStation[] RadioStations => radioStations ?? (radioStations = new RadioStation[0]);

    /// <summary>
    /// Reads the field directly, so asking does not allocate the empty array.
    /// </summary>
    public bool HasRadioStations => radioStations != null && radioStations.Length != 0;

    /// <summary>
    /// Layer numbers by type. Example for CtrCta or Airway: class A gives 117, classes B to D give
    /// 115 and any other class gives 114. Radio has the highest value at 120. Types not listed use
    /// the subtype checks, so an Other-type entry with subtype "RMZ" gets 118.
    /// </summary>
    public override int MapLayer
    {
      get
      {
        switch (Type)
        {
          case AirspaceType.Radio:
            return 120;
          case AirspaceType.Fir:
            return 119;
          case AirspaceType.Notam:
            return 111;
          case AirspaceType.DangerArea:
          case AirspaceType.ProhibitedArea:
          case AirspaceType.RestrictedArea:
            return 118;
          case AirspaceType.Airway:
          case AirspaceType.CtrCta:
            return Classification == AirspaceClassification.A
              ? 117
              : Classification == AirspaceClassification.B || Classification == AirspaceClassification.C || Classification == AirspaceClassification.D
                ? 115
                : 114;
          case AirspaceType.Sporting:
          case AirspaceType.Parachuting:
            return 113;
          case AirspaceType.Matz:
          case AirspaceType.Atz:
            return 112;
          case AirspaceType.TransponderMandatoryZone:
          case AirspaceType.RadioMandatoryZone:
            return 118;
          default:
            if (IsRadioMandatoryZone(this) || IsTransponderMandatoryZone(this))
            {
              return 118;
            }
            else
            {
              return 112; //by default even if its a airspace type which ended up in Other eg. Gliders in the Sky
            }
        }
      }
    }

    /// <summary>
    /// Other-type entries count only with the two sanctuary subtypes. NatureZone always counts.
    /// </summary>
    public static bool IsBirdZone(AirspaceEntity airspace)
    {
      if (airspace.Type == AirspaceType.Other)
      {
        return airspace.SubType == "Bird Sanctuary" || airspace.SubType == "Protected Area";
      }
      else if (airspace.Type == AirspaceType.NatureZone)
      {
        return true;
      }

      return false;
    }

    public static bool IsTransponderMandatoryZone(AirspaceEntity airspace)
    {
      if (airspace.Type == AirspaceType.Other)
      {
        return airspace.SubType == "TMZ" || airspace.SubType == "Transponder Mandatory Zone";
      }
      else if (airspace.Type == AirspaceType.TransponderMandatoryZone)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Besides the RMZ type and Other-type RMZ subtypes, a TMZ whose subtype is "RMZ/TMZ" also
    /// counts. Such an entry is then both a TMZ and an RMZ.
    /// </summary>
    public static bool IsRadioMandatoryZone(AirspaceEntity airspace)
    {
      if (airspace.Type == AirspaceType.Other)
      {
        return airspace.SubType == "RMZ" || airspace.SubType == "Radio Mandatory Zone";
      }
      else if (airspace.Type == AirspaceType.RadioMandatoryZone)
      {
        return true;
      }
      else if (airspace.Type == AirspaceType.TransponderMandatoryZone && airspace.SubType == "RMZ/TMZ")
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Checks run from broadest to narrowest, and any one that returns true stops the rest. The
    /// base cull is reached only when none fires. Example at scale 2.5e6: a Sporting zone is culled
    /// at the second check. A DangerArea passes, since 2.5e6 is not above 3e6, and goes on to base.
    /// </summary>
    public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize,
      float smallestDetailSizeNm)
    {
      // At 3e6 and above, only airways, CTR/CTA and FIRs survive this step. FIRs are then held to
      // their own 5e6 limit below.
      if (scale >= 3e+6)
      {
        switch (Type)
        {
          case AirspaceType.Airway:
          case AirspaceType.CtrCta:
          case AirspaceType.Fir:
            break;
          default:
            return true;
        }
      }

      if (scale >= 2e+6 && Type == AirspaceType.Sporting)
      {
        return true;
      }

      if (IsWinchLaunching() || IsHangGliding() || IsParaGliding() || IsAerobatics())
      {
        if (scale > LABELTHRESHOLD)
        {
          return true;
        }
      }

      // Per-type upper scale limits: 5e6 for FIR, 3e6 for restricted-type areas, airways, CTR/CTA
      // and radio areas, and 2e6 for everything else.
      switch (Type)
      {
        case AirspaceType.Fir:
          if (scale > 5e+6)
          {
            return true;
          }
          break;
        case AirspaceType.DangerArea:
        case AirspaceType.ProhibitedArea:
        case AirspaceType.RestrictedArea:
        case AirspaceType.Airway:
        case AirspaceType.CtrCta:
        case AirspaceType.Radio:
          if (scale > 3e+6)
          {
            return true;
          }
          break;
        default:
          if (scale > 2e+6)
          {
            return true;
          }

          break;
      }

      return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
    }

    protected override string GetNameForDisplay()
    {
      return FriendlyName;
    }

    /// <summary>
    /// Short label for the chart. Identifier must not be null, because its Length is read for the
    /// area types and airways.
    /// </summary>
    public string GetChartNameLabel()
    {
      switch (Type)
      {
        case AirspaceType.DangerArea:
        case AirspaceType.ProhibitedArea:
        case AirspaceType.RestrictedArea:
          // An identifier longer than three characters whose first three are letters loses its
          // first two. Example: "XYR201" becomes "R201".
          if (Identifier.Length > 3 && char.IsLetter(Identifier, 0) && char.IsLetter(Identifier, 1) &&
              char.IsLetter(Identifier, 2))
          {
            return Identifier.Substring(2);
          }
          else if (Identifier.Length != 0)
          {
            return Identifier;
          }

          return FriendlyType;
        case AirspaceType.Airway:
          if (Identifier.Length != 0)
          {
            return Identifier;
          }

          return FriendlyType;
        case AirspaceType.Notam:
          // Only the NotamDefaultAirspace subclass carries a NOTAM. Any other NOTAM-type entry
          // breaks out and gets FriendlyType.
          NotamDefaultAirspace notamAirspace = this as NotamDefaultAirspace;
          if (notamAirspace != null)
          {
            return NotamInterpretation.GetNotamSubject(notamAirspace.Notam);
          }

          break;
        case AirspaceType.Fir:
          return FriendlyName;
      }

      return FriendlyType;
    }

    /// <summary>
    /// Flight level 195 is the default VFR ceiling used to choose the open-ended "+" form.
    /// </summary>
    public static string FormatFriendlyVerticalGeometry(VerticalGeometry geometry)
    {
      return FormatFriendlyVerticalGeometry(geometry, 195);
    }

    public static string FormatFriendlyVerticalGeometry(VerticalGeometry geometry, int vfrLimitsFlightLevel)
    {
      // With no max values and equal bottom and top of the same type, the range collapses to one
      // formatted level.
      if (geometry.BottomMax == VerticalPosition.Invalid && geometry.TopMax == VerticalPosition.Invalid)
      {
        if (geometry.Bottom.Type == geometry.Top.Type)
        {
          if (geometry.Bottom.Value == geometry.Top.Value)
          {
            return FormattingOptions.Default.FormatLevel(geometry.Bottom);
          }
        }
      }

      // Determine if it's above the VRF limits
      var skipBottom = IsAboveVfrLimits(geometry.Top, vfrLimitsFlightLevel);

      string bottomString = null;

      // A zero bottom with no BottomMax is printed as "SFC". A top above the VFR limit forces the
      // bottom to be formatted, because the result then shows only the bottom.
      if (geometry.BottomMax != VerticalPosition.Invalid || geometry.Bottom.Value > 0 || skipBottom)
      {
        bottomString = FormattingOptions.Default.FormatLevel(geometry.Bottom);

        if (geometry.BottomMax != VerticalPosition.Invalid)
        {
          // "AMSL" marks the altitude when its paired maximum is given as a height, so the two
          // readings are told apart.
          if (geometry.Bottom.Type == VerticalPositionType.Altitude && geometry.BottomMax.Type == VerticalPositionType.Height)
          {
            bottomString += " AMSL";
          }

          bottomString += " (" + FormattingOptions.Default.FormatLevel(geometry.BottomMax) + ")";
        }
      }

      // Example with the 195 limit: a top at FL245 returns FormatLevel(Bottom) plus "+", and the
      // top is never shown.
      if (skipBottom)
      {
        return bottomString + "+";
      }

      // Example: a bottom of 0 with a top at FL100 gives "SFC-" plus FormatLevel(Top).
      var returnValue = bottomString == null ? "SFC-" : bottomString + "-";

      returnValue += FormattingOptions.Default.FormatLevel(geometry.Top);

      if (geometry.TopMax != VerticalPosition.Invalid)
      {
        if (geometry.Top.Type == VerticalPositionType.Altitude && geometry.TopMax.Type == VerticalPositionType.Height)
        {
          returnValue += " AMSL";
        }

        returnValue += " (" + FormattingOptions.Default.FormatLevel(geometry.TopMax) + ")";
      }

      return returnValue;
    }

    /// <summary>
    /// Altitude is compared in feet against the level times 100, so limit 195 means 19500. Flight
    /// levels are compared directly. Height values never count as above the limit.
    /// </summary>
    private static bool IsAboveVfrLimits(VerticalPosition level, int vfrLimitsFlightLevel)
    {
      if (level == VerticalPosition.Unlimited)
      {
        return true;
      }

      if (level.Type == VerticalPositionType.Altitude && level.Value >= vfrLimitsFlightLevel * 100)
      {
        return true;
      }

      if (level.Type == VerticalPositionType.FlightLevel && level.Value >= vfrLimitsFlightLevel)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// A limit of 9999 means only an Unlimited top, or an altitude of 999900 or more, takes the "+"
    /// form. Other ranges print both ends.
    /// </summary>
    public static string FormatVerticalGeometry(VerticalGeometry geometry)
    {
      return FormatFriendlyVerticalGeometry(geometry, 9999);
    }

    /// <summary>
    /// Appends label/value rows after the base rows, in display order. Identifier, PhoneContact and
    /// Notes are read through Length, so they must be non-null.
    /// </summary>
    protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
    {
      base.GetInformation(information, serviceProvider);

      if (VerticalGeometry != VerticalGeometry.Empty)
      {
        information.Add(new KeyValuePair<string, string>("Vertical", FormatVerticalGeometry(VerticalGeometry)));
      }

      string formattedSquawk;
      RadioStation radioStation;

      // A UK listening squawk adds its callsign, a frequency padded to three decimals and the
      // squawk taken from Identifier.
      if (IsUKListeningSquawk(out formattedSquawk, out radioStation))
      {
        information.Add(new KeyValuePair<string, string>("Callsign", radioStation.Callsign));
        information.Add(new KeyValuePair<string, string>("Frequency", radioStation.Frequency.ToString("000.000")));
        information.Add(new KeyValuePair<string, string>("Squawk", formattedSquawk));
      }

      if (Type == AirspaceType.DangerArea || Type == AirspaceType.RestrictedArea ||
          Type == AirspaceType.ProhibitedArea)
      {
        information.Add(new KeyValuePair<string, string>("Location", Name));
      }

      if (Identifier.Length != 0 && Type != AirspaceType.Radio)
      {
        information.Add(new KeyValuePair<string, string>("Ident", Identifier));
      }

      // The class row appears only when no service provider is passed.
      if (serviceProvider == null && Classification != AirspaceClassification.Other)
      {
        information.Add(new KeyValuePair<string, string>("Class",
          Obstruction.GetFriendlyEnum(typeof(AirspaceClassification), Classification)));
      }

      if (Active != AirspaceActive.Unknown)
      {
        information.Add(new KeyValuePair<string, string>("Active", GetFriendlyActive()));
      }

      if (Applicability != AirspaceApplicability.Unknown)
      {
        // Flags are joined with the current culture's list separator. Example: Gliders with
        // NightFlying gives "Gliders", the separator, then "Night Flying".
        string applicability = string.Empty;

        if ((Applicability & AirspaceApplicability.Gliders) == AirspaceApplicability.Gliders)
        {
          applicability += (applicability.Length != 0
                             ? CultureInfo.CurrentCulture.TextInfo.ListSeparator
                             : string.Empty) + "Gliders";
        }

        if ((Applicability & AirspaceApplicability.Helicopters) == AirspaceApplicability.Helicopters)
        {
          applicability += (applicability.Length != 0
                             ? CultureInfo.CurrentCulture.TextInfo.ListSeparator
                             : string.Empty) + "Helicopters";
        }

        if ((Applicability & AirspaceApplicability.Microlights) == AirspaceApplicability.Microlights)
        {
          applicability += (applicability.Length != 0
                             ? CultureInfo.CurrentCulture.TextInfo.ListSeparator
                             : string.Empty) + "Microlights";
        }

        if ((Applicability & AirspaceApplicability.NightFlying) == AirspaceApplicability.NightFlying)
        {
          applicability += (applicability.Length != 0
                             ? CultureInfo.CurrentCulture.TextInfo.ListSeparator
                             : string.Empty) + "Night Flying";
        }

        information.Add(new KeyValuePair<string, string>("Applies to", applicability));
      }

      string header, website;

      // Website-style contacts are left out of the Phone row.
      if (PhoneContact.Length != 0 && !IsPhoneNumberWebsite(PhoneContact, out header, out website))
      {
        information.Add(new KeyValuePair<string, string>("Phone", PhoneContact));
      }

      if (Notes.Length != 0)
      {
        // Exactly "Squawk " plus four characters is shown as a Squawk row with those four
        // characters. Example: "Squawk 1234" shows "1234". Any other text appears as Notes.
        if (Notes.Length == 11 && Notes.StartsWith("Squawk ", StringComparison.InvariantCultureIgnoreCase))
        {
          information.Add(new KeyValuePair<string, string>("Squawk", Notes.Substring(7)));
        }
        else
        {
          information.Add(new KeyValuePair<string, string>("Notes", Notes));
        }
      }
    }

    public static bool IsPhoneNumberWebsite(string phoneNumber, out string header, out string website)
    {
      header = null;
      website = null;

      if (phoneNumber.StartsWith("http://"))
      {
        website = phoneNumber;
        var bracketIndex = website.IndexOf(" (");
        if (bracketIndex != -1 && website[website.Length - 1] == ')')
        {
          // The length is the total minus the bracket index minus 3, which skips the space and
          // opening bracket at the front and the closing ')' at the end.
          header = website.Substring(bracketIndex + 2, website.Length - bracketIndex - 3);
          website = website.Substring(0, bracketIndex);
        }
        else
        {
          header = "Website";
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Joins each station's friendly text with " or ". Returns an empty string when there are no
    /// stations.
    /// </summary>
    public string GetFriendlyRadio()
    {
      var returnValue = string.Empty;
      foreach (RadioStation radio in RadioStations)
      {
        if (returnValue.Length != 0)
        {
          returnValue += " or ";
        }

        returnValue += radio.ToFriendlyString();
      }

      return returnValue;
    }

    private string GetFriendlyActive()
    {
      switch (Active)
      {
        case AirspaceActive.EveryDay:
          return "Every day";
        case AirspaceActive.WeekDay:
          return "Weekdays";
        case AirspaceActive.ByNotam:
          return "By NOTAM";
        case AirspaceActive.ByAup:
          return "By AUP";
        default:
          return "Unknown";
      }
    }

    /// <summary>
    /// Checks run in a fixed order: winch launching, any non-empty subtype, the TMZ, RMZ and
    /// bird-zone tests, then the per-type names, then the enum's own name. A non-empty subtype
    /// therefore wins over every type name except winch launching.
    /// </summary>
    public string FriendlyType
    {
      get
      {
        if (IsWinchLaunching())
        {
          return "Winch Launching";
        }

        if (SubType.Length != 0)
        {
          string result = string.Empty;
          // An "(HX)" suffix on Name is carried onto the subtype text. The FIS radio case returns
          // its long name without it.
          if (Name.EndsWith("(HX)"))
          {
            result += " (HX)";
          }

          if (Type == AirspaceType.Radio && SubType == "FIS")
          {
            return "Flight Information Service";
          }

          return SubType + result;
        }

        if (IsTransponderMandatoryZone(this))
        {
          return "TMZ";
        }

        if (IsRadioMandatoryZone(this))
        {
          return "RMZ";
        }

        if (IsBirdZone(this))
        {
          return "Wildlife Sanctuary";
        }

        string returnValue;

        switch (Type)
        {
          case AirspaceType.CtrCta:
            if (Classification == AirspaceClassification.Other)
            {
              returnValue = "Controlled Airspace";
            }
            else
            {
              returnValue = "Class " +
                            Obstruction.GetFriendlyEnum(typeof(AirspaceClassification), Classification);
            }

            if (Name.EndsWith("(HX)"))
            {
              returnValue += " (HX)";
            }

            return returnValue;
          case AirspaceType.Airway:
            return "Airway";
          case AirspaceType.DangerArea:
            return "Danger Area";
          case AirspaceType.ProhibitedArea:
            return "Prohibited Area";
          case AirspaceType.RestrictedArea:
            return "Restricted Area";
          case AirspaceType.Matz:
            return "MATZ";
          case AirspaceType.Atz:
            return "ATZ";
          case AirspaceType.Sporting:
            return "Aerial Sports";
          case AirspaceType.Parachuting:
            return "Dropzone";
          case AirspaceType.Notam:
            return "NOTAM";
          case AirspaceType.Fir:
            return "FIR";
          case AirspaceType.Radio:
            return "Radio Service";
          case AirspaceType.TransponderMandatoryZone:
            return "TMZ";
          case AirspaceType.RadioMandatoryZone:
            return "RMZ";
          case AirspaceType.NatureZone:
            return "Wildlife Sanctuary";
        }

        return Type.ToString();
      }
    }

    /// <summary>
    /// Combines Name or Identifier with FriendlyType. A "Unnamed" placeholder name is replaced by
    /// the identifier or dropped.
    /// </summary>
    public string FriendlyName
    {
      get
      {
        switch (Type)
        {
          case AirspaceType.Airway:
            return FriendlyType + " " + Name;
          case AirspaceType.DangerArea:
          case AirspaceType.ProhibitedArea:
          case AirspaceType.RestrictedArea:
            if (Identifier.Length != 0)
            {
              return FriendlyType + " " + Identifier;
            }
            else
            {
              return Name + " " + FriendlyType;
            }
          case AirspaceType.Radio:
            // UK listening-squawk radio areas show Name with " FMC" in place of the type.
            if (IsUKListeningSquawk())
            {
              return Name + " FMC";
            }
            else if (Identifier.Length != 0)
            {
              return Identifier + " " + FriendlyType;
            }

            return Name + " " + FriendlyType;
        }

        if (Name == "Unnamed")
        {
          if (Identifier.Length != 0)
          {
            return FriendlyType + " " + Identifier;
          }

          return FriendlyType;
        }

        var returnValue = Name;
        // Strips " (HX)" so it is not repeated. Example: CtrCta class D named "Foo (HX)" gives
        // "Foo", then FriendlyType adds "Class <class> (HX)", moving the marker to the end.
        if (returnValue.EndsWith(" (HX)"))
        {
          returnValue = returnValue.Substring(0, returnValue.Length - 5);
        }

        return returnValue + " " + FriendlyType;
      }
    }

    public static bool IsTraOrTsa(AirspaceEntity airspace)
    {
      return airspace.Type == AirspaceType.RestrictedArea && (airspace.SubType == "TRA" ||
                                                               airspace.SubType == "TSA" ||
                                                               airspace.SubType == "TRA/TSA" ||
                                                               airspace.SubType == "CBA");
    }

    public bool IsGermanListeningSquawk()
    {
      string formattedSquawk;
      RadioStation radioStation;
      return IsGermanListeningSquawk(out formattedSquawk, out radioStation);
    }

    /// <summary>
    /// True only for a TMZ with exactly one radio station and Notes of the form "Squawk " plus four
    /// characters. Reading RadioStations here may replace a null field with an empty array.
    /// </summary>
    public bool IsGermanListeningSquawk(out string formattedSquawk, out RadioStation radioStation)
    {
      if (IsTransponderMandatoryZone(this) && RadioStations.Length == 1 && Notes.Length == 11 &&
          Notes.StartsWith("Squawk ", StringComparison.InvariantCultureIgnoreCase))
      {
        formattedSquawk = Notes.Substring(7);
        radioStation = RadioStations[0];
        return true;
      }

      formattedSquawk = null;
      radioStation = null;
      return false;
    }

    public bool IsUKListeningSquawk()
    {
      string formattedSquawk;
      RadioStation radioStation;
      return IsUKListeningSquawk(out formattedSquawk, out radioStation);
    }

    /// <summary>
    /// Requires Radio type and an identifier of exactly four digits. With the right identifier but
    /// not exactly one station, formattedSquawk is still set, while radioStation is null and the
    /// result is false.
    /// </summary>
    public bool IsUKListeningSquawk(out string formattedSquawk, out RadioStation radioStation)
    {
      if (Type == AirspaceType.Radio && Identifier.Length == 4 && char.IsDigit(Identifier, 0) &&
          char.IsDigit(Identifier, 1) && char.IsDigit(Identifier, 2) && char.IsDigit(Identifier, 3))
      {
        formattedSquawk = Identifier;
        if (RadioStations.Length == 1)
        {
          radioStation = RadioStations[0];
          return true;
        }

        radioStation = null;
        return false;
      }

      formattedSquawk = null;
      radioStation = null;
      return false;
    }

    public enum RadioServiceLookupResult
    {
      AirfieldNotFound,
      ServiceNotFound,
      IncorrectFormat,
      Success
    }

    /// <summary>
    /// sharedRadioStationList is a caller-owned buffer. It is cleared on entry and copied with
    /// ToArray, so the caller can reuse it for the next airspace.
    /// </summary>
    public RadioServiceLookupResult PopulateRadioService(AerodromeManager airfieldManager,
      List<RadioStation> sharedRadioStationList)
    {
      sharedRadioStationList.Clear();

      IcaoEntity airfieldIcao;
      string designation;
      // Lookup-style contacts are matched against the named airfield's frequencies by designation.
      // Any other contact text falls back to parsing a trailing frequency.
      if (AirspaceManager.IsRadioStationLookup(RadioContact, out airfieldIcao, out designation))
      {
        var field = airfieldManager.FindByIcao(airfieldIcao);
        if (field == null)
        {
          return RadioServiceLookupResult.AirfieldNotFound;
        }

        foreach (var radio in field.Frequencies)
        {
          if (radio.Designation == designation)
          {
            sharedRadioStationList.Add(radio);
          }
        }

        if (sharedRadioStationList.Count == 0)
        {
          return RadioServiceLookupResult.ServiceNotFound;
        }

        radioStations = sharedRadioStationList.ToArray();
        return RadioServiceLookupResult.Success;
      }

      // A contact without a trailing frequency leaves no stations, which is reported as
      // IncorrectFormat.
      CreateDefaultRadioStationFromRadioContact();
      if (!HasRadioStations)
      {
        return RadioServiceLookupResult.IncorrectFormat;
      }

      return RadioServiceLookupResult.Success;
    }

    private static Dictionary<IcaoEntity, EarthPosition> firLabelPositions;
    /// <summary>
    /// Each line holds an identifier, a comma, then a position string parsed by
    /// EarthPosition.Parse.
    /// </summary>
    private static string firLabelPositionData = "BIRK,N632538.80 W0122130.50\r\nEGPX,N563310.75 E0003342.30\r\nEISN,N524246.30 W0122507.15\r\nEGTT,N540228.30 E0013505.75\r\nEGGX,N560230 W0134905\r\nLFMM,N420621.95 E0062736.40\r\nLECM,N393131.60 W0051258.45\r\nGMMM,N333303.00 W0105113.65\r\nLSAS,N471730.25 E0081219.95\r\nEDMM,N483455.05 E0112608.15\r\nEKDK,N560428.20 E0064203.10\r\nEPWW,N505538.60 E0204328.25\r\nENOR,N601943.50 E0023741.45\r\nESAA,N583546.55 E0185620.25\r\nEFIN,N605323.85 E0250929.95\r\nEETT,N591609.10 E0261317.85\r\nEVRR,N565933.80 E0221609.55\r\nEYVL,N543939.20 E0241030.90\r\nUMMV,N522808.75 E0282430.35\r\nUKLV,N510745.35 E0254424.45\r\nUKDV,N492748.20 E0365605.90\r\nUKFV,N433529.70 E0333239.90\r\nLRBB,N465433.65 E0251418.85\r\nLHCC,N473928.30 E0194204.80\r\nLZBB,N490723.50 E0185508.00\r\nLKAA,N502725.70 E0144557.45\r\nLOVV,N480606.80 E0142529.65\r\nLQSB,N443926.05 E0180434.55\r\nLBSR,N431615.80 E0242233.15\r\nLGGG,N360807.85 E0243058.75\r\nLCCC,N334204.25 E0322852.00\r\nLTAA,N415015.40 E0374414.90\r\nUGGG,N415256.80 E0414459.85\r\nLYBA,N433200.35 E0201434.85\r\nLWSS,N412503.80 E0214451.70\r\nLDZO,N443509.00 E0143956.35\r\nHKNA,S032206.80 E0420038.80\r\nFZZA,S000937.80 E0233047.50\r\nFNAN,S111210.90 E0105225.85\r\nFLFI,S134016.90 E0255626.70\r\nFVHF,S204846.20 E0301627.25\r\nFBGR,S211329.45 E0234137.50\r\nFYWF,S231602.30 E0121753.80\r\nFAJA,S273857.90 E0243812.10\r\nFACA,S352015.20 E0232710.80";

    /// <summary>
    /// Returns EarthPosition.Unknown for an invalid identifier or one missing from the table. The
    /// table is parsed into the static dictionary on the first valid call and reused afterwards. A
    /// repeated identifier keeps its last line.
    /// </summary>
    public static EarthPosition GetFirLabelPosition(string identifier)
    {
      if (!IcaoEntity.IsValidIdentifier(identifier))
      {
        return EarthPosition.Unknown;
      }

      var icao = IcaoEntity.GetIcaoEntity(identifier);

      if (firLabelPositions == null)
      {
        firLabelPositions = new Dictionary<IcaoEntity, EarthPosition>();

        foreach (var line in firLabelPositionData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
          var splitPosition = line.IndexOf(',');
          var lineIcao = IcaoEntity.GetIcaoEntity(line.Substring(0, splitPosition));
          var position = EarthPosition.Parse(line.Substring(splitPosition+1));

          firLabelPositions[lineIcao] = position;
        }
      }

      EarthPosition result;
      if (firLabelPositions.TryGetValue(icao, out result))
      {
        return result;
      }

      return EarthPosition.Unknown;
    }

    /// <summary>
    /// Copies every constructor attribute onto a new geometry. CreatorNote starts empty again, and
    /// radio stations are not carried over.
    /// </summary>
    public static AirspaceEntity NewGeometry(AirspaceEntity baseAirspace, AreaGeometry geometry,
      VerticalGeometry verticalGeometry)
    {
      return new AirspaceEntity(baseAirspace.Type, baseAirspace.Classification, baseAirspace.Active,
        baseAirspace.Applicability, baseAirspace.Name, baseAirspace.Identifier, baseAirspace.SubType,
        baseAirspace.RadioContact, baseAirspace.PhoneContact, baseAirspace.Notes, geometry,
        verticalGeometry);
    }
  }
}
