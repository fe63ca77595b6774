/*
 * Gathers every kind of aviation and map data (waypoints, airspace, airways, obstructions, spot
 * elevations, geography, NOTAM and AUP state, terrain and magnetic declination) behind one object,
 * building each manager in the constructor around a shared MapDataManager. Data files, whether
 * from charts, packaged resources or a custom directory, are parsed by LoadDataFileContents into
 * typed entity packages, which LoadOrUnloadEntityPackage routes to the matching manager. Chart
 * loading runs on a dedicated background thread started by PerformInitialChartLoad or
 * NotifyChartFilesChanged. The post-load tasks, radio-service population and ChartsChanged are
 * handed back through the host's EnqueueOperation. NotifyCustomDataChanged instead reloads the
 * custom directory synchronously on the caller's thread. SearchEntities offers a text search over
 * airways, airspaces and named spot elevations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation {
  /// <summary>
  ///   Manages all the chart data files and geographical entities in all the files.
  /// </summary>
  public class DataManager : IDisposable {
    /// <summary>
    /// Receives every status update and post-load step through EnqueueOperation; the chart thread
    /// never touches those managers' post-load work directly.
    /// </summary>
    private IDataManagerHost host;
    private string packagedResourcesPath;
    private string customDataPath;
    /// <summary>
    /// Set once by Dispose; afterwards LoadDataFileContents returns null for every file.
    /// </summary>
    private bool disposed;

    // background loading status
    private bool isBackgroundLoading;
    /// <summary>
    /// Guards PerformInitialChartLoad so that it can run only once; it is set before the loading
    /// thread starts, not when loading finishes.
    /// </summary>
    private bool initialLoadCompleted;
    /// <summary>
    /// Read and written by both the caller and the chart-loading thread, hence volatile; while
    /// true, further calls to NotifyChartFilesChanged return without starting a thread.
    /// </summary>
    private volatile bool loadingCharts;
    /// <summary>
    /// Empty string once a load finishes; BackgroundLoadStatusStart also passes an empty string
    /// from AnalyseCharts.
    /// </summary>
    private string backgroundLoadingStatus;
    /// <summary>
    /// Holds the package built by the most recent LoadCustomData, so that NotifyCustomDataChanged
    /// can unload it before reading the directory again; null when no custom files were found.
    /// </summary>
    private LoadedChartFile customPackage;


    private ChartLoader chartLoader;
    private MapDataManager mapDataManager;
    private WaypointManager waypointManager;
    private ObstructionManager obstructionManager;
    private SpotElevation2Manager spotElevationManager;
    private AirspaceManager airspaceManager;
    private AirspaceAlterationsManager airspaceAlterationsManager;
    private GeographyManager geographyManager;
    private PointGeographyManager pointGeographyManager;
    private TerrainElevationProvider terrainElevation;
    private NotamManager notamManager;
    private AupManager aupManager;
    private AirwayManager airwayManager;
    private MagneticDeclination magneticDeclination;

    /// <summary>
    /// Created lazily by the MefService getter, so it stays null until first requested.
    /// </summary>
    private GridMefService mefService;

    /// <summary>
    ///   Occurs when the background loading status changes.
    /// </summary>
    public event EventHandler BackgroundLoadingStatusChanged;
    /// <summary>
    /// PreBackgroundLoad and PostBackgroundLoad are raised only for the initial load and directly
    /// on the chart-loading thread, unlike ChartsChanged and BackgroundLoadingStatusChanged, which
    /// are raised inside operations queued on the host.
    /// </summary>
    public event EventHandler PreBackgroundLoad;
    public event EventHandler PostBackgroundLoad;
    public event EventHandler ChartsChanged;

    /// <summary>
    ///   Constructor.
    /// </summary>
    public DataManager(IDataManagerHost host,
      string packagedResourcesPath, string chartsTerrainPath, string customDataPath) {
      this.host = host;
      this.packagedResourcesPath = packagedResourcesPath;
      this.customDataPath = customDataPath;
      // The map data manager must exist first, because most managers below receive it through the
      // MapData property.
      mapDataManager = new MapDataManager();

      // Construction order matters: airspaceManager must precede airwayManager and aupManager, and
      // airspaceAlterationsManager must precede the NotamManager line, which reads it through the
      // property.
      waypointManager = new WaypointManager(MapData);
      obstructionManager = new ObstructionManager(MapData);
      spotElevationManager = new SpotElevation2Manager(MapData);
      airspaceManager = new AirspaceManager(MapData);
      // Any change to airspace content clears the alterations and tells the NOTAM and AUP
      // managers; see OnAirspaceChanged.
      airspaceManager.EntitiesChanged += OnAirspaceChanged;
      airspaceAlterationsManager = new AirspaceAlterationsManager();
      airwayManager = new AirwayManager(MapData, airspaceManager);
      geographyManager = new GeographyManager(MapData);
      pointGeographyManager = new PointGeographyManager(MapData);

      notamManager = new NotamManager(MapData, AirspaceAlterationsManager);
      aupManager = new AupManager(airspaceManager, airspaceAlterationsManager);

      terrainElevation = new TerrainElevationProvider(chartsTerrainPath);

      // When the coefficient file is absent, a MagneticDeclination built from null is used
      // instead, so later code always has a non-null calculator.
      var magCoffPath = Path.Combine(PackagedResourcesPath, "WMM2020.COF");
      if (FileSystem.FileExists(magCoffPath)) {
        // The stream is disposed as soon as the constructor returns, so MagneticDeclination must
        // read everything it needs while being constructed.
        using (var input = FileSystem.OpenReadStream(magCoffPath)) {
          magneticDeclination = new MagneticDeclination(input);
        }
      } else
        magneticDeclination = new MagneticDeclination(null);
      // These static setters hand the calculator to the RadioAid and AerodromeLoader types, not to
      // this instance; the MagneticDeclination setter repeats them whenever the value is replaced.
      RadioAid.SetMagneticDeclinationCalculator(magneticDeclination);
      AerodromeLoader.SetMagneticDeclinationCalculator(magneticDeclination);

      // This single entity is added straight into the map data through AddEntitiesCore rather than
      // through a manager package.
      mapDataManager.AddEntitiesCore(new Entity[] { new MaximumElevationFigureEntity() });

      // Built last because it receives this fully constructed manager.
      chartLoader = new ChartLoader(this, chartsTerrainPath);
    }

    /// <summary>
    /// Runs only during the initial background load (see AnalyseCharts), adding the rows below as
    /// one package to the miscellaneous waypoint manager.
    /// </summary>
    private void AddMountainPasses() {
      var csv = @"Albula,2312,N463500.00 E0095030.00,250,
Bernina,2328,4624.744N 01001.71E,290,8600
Flüela,2383,464501N 0095652E,320,
Forclaz,1526,460332N 0070008E,250,
Furka,2431,463422N 0082500E,250,
Gemmi,2270,462352N 0073649E,5,9200
Glaubenbühl,1611,464912N 0080539E,255,
Grand St. Bernard,2469,455208N 0071014E,260,9500
Grimsel,2165,4633.72N 00820.34E,280,9200
Grosse Scheidegg,1962,4639.54N 00806.78E,15,
Ibergeregg,1406,470103N 0084400E,45,
Jaun,1509,463527N 0072020E,285,
Julier,2284,4628.32N 00943.74E,270,8600
Klausen,1948,465205N 0085120E,265,
Lenzerheide,1549,464523N 0093334E,20,8600
Livigno,2315,462633N 0100325E,,
Lukmanier,1915,463346N 0084803E,360,7500
Maloja,1815,4624.06N 00941.7E,35,7200
Pas de Morgins,1369,461459N 0065045E,345,
Rawil,2429,462300N 0072630E,200,
Mosses,1445,462411.46N 0070608.34E,360,
Nufenen,2478,462841N 0082335E,260,9200
Oberalp,2044,4639.54N 00840.26E,310,
Ofen (Fuorn Pass),2149,4638.472N 01017.598E,290,
Pillon,1546,462125N 0071256E,260,
Pragel,1550,N470000.00 E0085207.00,15,
San Bernardino,2065,N462946 E0091013,10,
Sanetsch,2242,461949N 0071710E,280,8400
Simplon,2005,461506N 0080200E,255,8300
Splügen,2113,463020N 0091949E,335,8000
St. Gotthard,2108,463333N 0083341E,345,8200
Strela,2352,464846.44N 0094746.32E,310,
Susten,2224,4643.8N 00826.94E,260,
Umbrail,2501,463235N 0102602E,5,
San Giacomo,2313,462733N 0082709E,60,
Septimer,2310,4625.2N 00938.28E,10,
Riseten,2189,465841N 0091448E,270,
Panix,2404,465121N 0090614E,75,
Kisten,2503,464927N 0090126E,140,
Kunkels,1357,465122N 0092442E,160,
Sattelegg,1190,470738N 0085048E,60,
Greina,2355,463645N 0085738E,80,
San Jorio,2012,461000N 0090933E,90,
Segnas,2625,465411N 0091329E,280,
Brünig,1008,464528N 0080816E,45,
Gailbergsattel,981.1512,N464259.30 E0125805.25,340,
Plöckenpass,1356.97,N463613.00 E0125642.35,0,
Cason di Lanza,1552.042,N463326.15 E0131632.85,290,
Seeberg,1215.238,N462508.40 E0143135.75,30,
Gemstelpass,1676.095,N471607.30 E0100748.85,80,
Flexenpass,1773.022,N470928.90 E0100955.05,0,
Arlberg,1793.138,N470746.75 E0101242.55,330,
Zeinisjoch,1842.211,N465831.10 E0100831.90,290,
Schlappiner Joch,2200.961,N465528.30 E0095425.70,30,
Bielerhöhe,2036.978,N465508.60 E0100622.85,80,
Kalser Tauern,2514.905,N470726.00 E0123721.00,60,
Futschöl,2768.194,N465155.90 E0101253.70,0,
Fernpass,1211.885,N472151.40 E0105019.65,135,
Hahntennjoch,1894.027,N471713.25 E0103924.70,90,
Grießenpass,975.0552,N472710.10 E0123952.55,280,
Gschütt,957.072,N473524.80 E0133003.25,80,
Pötschenpass,993.0384,N473720.55 E0134140.80,130,
Pyhrn,954.024,N473716.20 E0141803.70,40,
Schoberpass,849.1728,N472656.50 E0144019.60,110,
Präbichl,1232.002,N473126.35 E0145653.00,140,
Seebergsattel,1217.981,N473737.00 E0151749.40,60,
Klammhöhe,618.1344,N480343.85 E0155046.05,30,
Timmelsjoch,2491.13,N465419.25 E0110553.20,100,
Brennerpass,1374.038,N470016.05 E0113032.75,30,
Gerlos,1531.01,N471433.10 E0120645.35,90,
Thurn,1274.064,N471830.00 E0122429.35,340,
Hundskehljoch,2558.796,N470335.40 E0120344.95,0,
Staller Sattel,2051.914,N465327.70 E0121124.30,90,
Brennkogelscharte,2576.17,N470457.80 E0125033.45,340,
Katschberg,1641.043,N470334.20 E0133659.65,350,
Turracherhöhe,1794.967,N465454.60 E0135232.05,340,
Hohentauern,1274.064,N472603.00 E0142901.00,90,
Penser Joch,2211,464908N 0112632E,90,
Monte Giovo,2094,N465021 E0111912,90,
Gardena,2136,463300N 0114834E,70,
Sella,2218,463031N 0114546E,110,
Croce di Comelico,1636,463921.51N 0122512.62E,130,
Gampen,1518,463149N 0110643E,20,
Gavia,2621,462037N 0102915E,75,
Tonale,1883,461529N 0103451E,80,
Campolongo,1875,463112N 0115227E,10,
Foscagno,2291,46.495N 010.209E,135,
Cercen,2624,N462245 E0104340,10,
Giau,2236,462857N 0120314E,60,
Valparola,2168,463236N 0115825E,150,
Falzarego,2105,463108N 0120034E,90,
Fedaia,2057,462713N 0115320E,110,
Niger,1688,462726N 0113509E,90,
Karer,1745,462424N 0113625E,160,
Lavazè,1808,N462116 E0112932,50,
Cinque Croci,2016,461031.12N 0113300.68E,60,
Manghen,2047,461031N 0112621E,110,
Reschen,1504,465053N 0103018E,0,";

      // Each row is: name, elevation in metres, position, an angle, and an optional recommended
      // altitude in feet; the fifth field may be empty.
      var passes = new List<Waypoint>();
      foreach (var row in Csv.ParseCsvStream(new StringReader(csv))) {
        var name = row[0];
        // Converts metres to feet and truncates toward zero: 2312 / 0.3048 = 7585.3, stored as
        // 7585.
        var elevationFeet = (short)(float.Parse(row[1], CultureInfo.InvariantCulture) / 0.3048f);
        // ParseForgiving accepts the mixed position styles in the table, both with and without
        // hemisphere prefixes, and with or without decimal minutes.
        var position = EarthPosition.ParseForgiving(row[2]);
        // The angle is halved so that it fits in a byte: 250 becomes 125, and 360 becomes 180; an
        // empty field (as in the Livigno row) is stored as 255.
        var angleInHalfDegrees = row[3].Length == 0 ? (byte)255 : (byte)(int.Parse(row[3], CultureInfo.InvariantCulture) / 2);
        // An empty recommended altitude becomes 0, and a value such as 8600 is kept unchanged in
        // feet.
        var recommendedAltitudeFeet = row[4].Length == 0 ? (short)0 : short.Parse(row[4], CultureInfo.InvariantCulture);
        var pass = new MountainPass(position, name, elevationFeet, recommendedAltitudeFeet, angleInHalfDegrees);
        passes.Add(pass);
      }
      // All passes go in as one package; the true argument is passed the same way as every other
      // AddPackage call in this file.
      WaypointManager.MiscWaypointManager.AddPackage(new EntityPackage<Waypoint>(passes), true);
    }

    /// <summary>
    /// Each label is a polyline along which a country or region name is drawn; the scale bounds
    /// decide at which map scales it appears.
    /// </summary>
    private void AddCountryNameLines() {
      var lines = new[] {
        CreateCountryLabel("United Kingdom", "N572931.40 W0050222.90,N561134.85 W0034324.95,N544841.30 W0022818.10,N533053.35 W0013618.00,N513346.25 W0004417.85"),

        CreateCountryLabel("Ireland", "N534800.60 W0091832.30,N533853.60 W0081458.85,N532618.25 W0071907.60,N530752.90 W0062120.80"),

        CreateCountryLabel("Portugal", "N374528.85 W0080325.50,N391254.90 W0081458.85,N402651.80 W0080325.50,N411916.90 W0073041.00"),
        CreateCountryLabel("Spain", "N402059.80 W0055618.55,N410908.60 W0032018.20,N414347.65 W0010333.45,N420351.90 E0010137.90"),
        CreateCountryLabel("France", "N463505.70 W0001720.05,N471710.65 E0021449.20,N474822.70 E0041805.00,N481759.30 E0064427.55"),
        CreateCountryLabel("Belgium", "N505813.30 E0032018.20,N504224.60 E0043427.25,N502059.05 E0053956.30"),
        CreateCountryLabel("Netherlands", "N515215.95 E0044013.95,N522004.05 E0051005.10,N524659.85 E0054445.20,N531155.40 E0063058.60"),
        CreateCountryLabel("Germany", "N505056.10 E0071223.15,N510641.90 E0083316.65,N511958.05 E0100152.40,N513046.55 E0112637.05,N513945.05 E0124828.35,N514654.60 E0135846.25"),
        CreateCountryLabel("Switzerland", "N464102.75 E0063840.85,N464659.20 E0073041.00,N465135.95 E0083023.30,N465334.40 E0093552.35"),
        CreateCountryLabel("Austria", "N470603.15 E0124828.35,N471710.65 E0140041.80,N473328.00 E0150415.30,N475803.90 E0160202.10"),
        CreateCountryLabel("Czechia", "N495503.50 E0125903.90,N495234.60 E0141704.05,N494736.50 E0153210.90,N493930.90 E0164033.30,N492353.35 E0175735.65"), // A.K.A. Czech Republic
        CreateCountryLabel("Poland", "N525727.65 E0153602.00,N524330.05 E0175051.20,N522114.60 E0195602.60,N514431.50 E0223358.50"),
        CreateCountryLabel("Italy", "N450350.20 E0103632.50,N435017.15 E0112734.80,N424755.90 E0123557.20,N415350.55 E0135650.70,N410908.60 E0152330.90"),
        CreateCountryLabel("Norway", "N590738.70 E0071907.60,N603731.20 E0080325.50,N615043.70 E0085330.05,N630345.20 E0101423.55"),
        CreateCountryLabel("Sweden", "N594000.05 E0135552.90,N613322.80 E0143033.00,N632342.40 E0152819.80,N645916.05 E0165108.85,N662231.50 E0184251.30"),
        CreateCountryLabel("Finland", "N610155.70 E0225118.50,N615138.20 E0244456.55,N624520.10 E0262505.65,N634559.20 E0272839.10,N645600.40 E0275145.85,N661400.65 E0273621.35,N672047.60 E0264421.25"),
        CreateCountryLabel("Estonia", "N585744.30 E0235256.45,N585046.50 E0250021.00,N583646.75 E0260550.05,N581939.40 E0265945.70"),
        CreateCountryLabel("Latvia", "N570123.90 E0243714.30,N565156.60 E0254438.90,N563916.50 E0263443.45,N561447.60 E0273425.80"),
        CreateCountryLabel("Lithuania", "N554017.60 E0213807.25,N554017.60 E0223749.60,N553451.40 E0233340.85,N552356.70 E0242932.05,N550304.40 E0253305.55"),
        CreateCountryLabel("Belarus", "N525837.25 E0244456.55,N532142.70 E0263834.55,N534110.55 E0282625.90,N535557.60 E0303528.40"),
        CreateCountryLabel("Ukraine", "N492238.10 E0241954.25,N493353.95 E0264421.25,N493623.80 E0292608.25,N492738.80 E0320013.05,N490732.95 E0343613.40,N482813.25 E0372542.65"),
        CreateCountryLabel("Moldova", "N480821.80 E0273523.60,N474743.85 E0280905.85,N472539.50 E0283603.70,N470207.05 E0285030.40,N464023.10 E0285519.30"),
        CreateCountryLabel("Romania", "N454946.65 E0214353.95,N455348.10 E0230643.00,N454826.10 E0242345.40,N453338.05 E0254830.00,N450511.80 E0272643.55,N445418.10 E0275732.50"),
        CreateCountryLabel("Slovakia", "N481251.50 E0173331.15,N483435.95 E0184446.90,N484835.00 E0194624.80,N485339.15 E0204411.60,N485726.95 E0214002.80"),
        CreateCountryLabel("Hungary", "N465215.40 E0170437.75,N465334.40 E0182335.70,N470642.50 E0194820.35,N473406.95 E0211656.10"),
        CreateCountryLabel("Slovenia", "N455307.85 E0135748.50,N460109.90 E0142935.20,N461310.80 E0150904.20,N462748.40 E0154344.25"),
        CreateCountryLabel("Croatia", "N454544.95 E0160202.10,N453700.25 E0164033.30,N452814.20 E0173331.15,N452410.90 E0183704.65"),
        CreateCountryLabel("Bosnia & Herzegovina", "N444850.40 E0161042.10,N443427.90 E0163446.60,N441839.10 E0170633.35,N440532.05 E0173917.85,N435427.05 E0180713.45,N434114.65 E0184642.45"),
        CreateCountryLabel("Bulgaria", "N423346.40 E0230154.10,N423138.70 E0240723.10,N423554.00 E0251545.50,N424631.10 E0263639.00,N425706.40 E0272936.90"),
        CreateCountryLabel("Greece", "N400745.85 E0211011.65,N392106.85 E0212340.55,N383742.15 E0214100.60,N375305.25 E0220211.75,N371151.30 E0222811.80"),
        CreateCountryLabel("Serbia", "N454014.15 E0193733.20,N450544.45 E0201103.95,N442825.35 E0204032.00,N434657.00 E0210925.40,N424920.70 E0213600.15"),
        CreateCountryLabel("Montenegro", "N423130.15 E0183911.75,N424117.05 E0185338.45,N424855.25 E0190949.15,N425334.80 E0192818.50,N425723.30 E0195453.25"),
        CreateCountryLabel("Albania", "N421425.85 E0194245.20,N412731.10 E0200039.95,N405006.00 E0200735.95,N401219.60 E0200701.30"),
        CreateCountryLabel("North Macedonia", "N412705.10 E0204728.00,N413845.60 E0214221.50,N414814.85 E0223933.60"),
        CreateCountryLabel("Turkey", "N381504.45 E0283017.05,N384943.35 E0310519.60,N391424.40 E0341755.55,N392151.55 E0373031.50,N391125.35 E0421045.50"),
        CreateCountryLabel("Denmark", "N560508.50 E0081458.85,N555736.45 E0093552.35,N554543.10 E0105254.75,N553029.90 E0120957.15"),
        CreateCountryLabel("Luxembourg", "N500428.10 E0060055.90,N495632.80 E0060009.65,N494806.30 E0060251.45,N494222.90 E0060705.70,N493239.00 E0061815.95"),
        CreateCountryLabel("Iceland", "N644952.50 W0213611.70,N644001.00 W0200833.70,N643732.50 W0181944.60,N644611.10 W0163251.05,N650408.75 W0145437.50"),
        CreateCountryLabel("Greenland", "N690057.80 W0481935.15,N691420.65 W0433921.20,N692432.65 W0371800.40,N692412.35 W0294817.20"),
        CreateCountryLabel("Cyprus", "N345151.05 E0323038.90,N345538.55 E0325236.25,N350409.70 E0332129.65,N351405.00 E0334436.40"),
        CreateCountryLabel("Georgia", "N414639.50 E0450319.45,N420945.60 E0432916.00,N422554.65 E0421341.05,N423931.35 E0404530.30"),
        CreateCountryLabel("Russia", "N561712.00 E0354504.65,N582542.95 E0422932.20,N595207.35 E0493050.85,N605359.00 E0570816.30"),
        CreateCountryLabel("DR Congo", "S020900.70 E0185033.55,S022228.95 E0215918.40,S025902.20 E0243323.20,S042140.95 E0273621.35"),
        CreateCountryLabel("Kenya", "N024338.85 E0360058.00,N011310.95 E0373520.40,S001915.60 E0385027.25,S020118.75 E0400338.55"),
        CreateCountryLabel("Tanzania", "S051720.25 E0310617.35,S065500.20 E0330346.50,S083414.30 E0353400.15,S095017.05 E0382916.10"),
        CreateCountryLabel("Angola", "S121549.45 E0143619.65,S120431.70 E0171220.00,S115852.60 E0193647.00,S120045.65 E0214940.60"),
        CreateCountryLabel("Zambia", "S152249.25 E0241016.45,S150222.60 E0263834.55,S142507.40 E0290106.00,S131403.45 E0313119.65"),
        CreateCountryLabel("Malawi", "S121742.40 E0335937.75,S131940.85 E0340328.85,S141355.60 E0342048.90,S152632.05 E0350506.75"),
        CreateCountryLabel("Mozambique", "S190710.55 E0335155.50,S175557.35 E0353751.30,S162738.65 E0371213.70,S143618.65 E0381000.50,S122321.05 E0384636.15"),
        CreateCountryLabel("Zimbabwe", "S184518.90 E0265554.60,S191427.15 E0281843.65,S192521.40 E0294915.00,S192710.35 E0315230.80"),
        CreateCountryLabel("Botswana", "S235346.10 E0210522.75,S232904.60 E0225900.75,S225007.20 E0245238.80,S214036.20 E0264616.80"),
        CreateCountryLabel("Namibia", "S184329.45 E0151842.00,S205920.45 E0160104.30,S231828.25 E0170242.20,S255601.90 E0184838.00"),
        CreateCountryLabel("South Africa", "S310852.10 E0190206.90,S304046.70 E0220856.20,S295232.65 E0243909.85,S282141.35 E0272056.90,S254537.90 E0302746.20"),
        CreateCountryLabel("Morocco", "N234311.75 W0142446.30,N262851.80 W0123303.85,N284341.00 W0095703.50,N304046.70 W0065952.00,N321740.50 W0040827.20"),
        CreateCountryLabel("Algeria", "N274040.30 W0061701.35,N281439.15 W0035636.05,N284323.70 W0005000.80,N291200.40 E0031026.10,N292344.95 E0060138.05,N292846.50 E0080053.80"),


        CreateCountryLabel("United States of America", "N404045.80 W1174139.70,N380644.85 W1005324.20,N363453.15 W0824121.80"),
        CreateCountryLabel("Canada", "N531413.75 W1140401.45,N530902.20 W0954319.10", 15000*1000, int.MaxValue),

        CreateCountryLabel("Yukon", "N640346.30 W1394547.00,N622122.10 W1301932.45", 3*1000*1000, 15000*1000),
        CreateCountryLabel("Northwest Territories", "N675837.20 W1301923.00,N655741.25 W1255141.00,N640838.20 W1202229.05,N623934.55 W1135524.20,N614353.75 W1071014.10", 3*1000*1000, 15000*1000),
        CreateCountryLabel("Nunavut", "N662652.70 W1032933.80,N650559.80 W0920402.00", 3*1000*1000, 15000*1000),
        CreateCountryLabel("Quebec", "N512858.65 W0765245.50,N511055.60 W0665737.55", 3*1000*1000, 15000*1000),
        CreateCountryLabel("Ontario", "N502820.90 W0920540.80,N495846.60 W0813357.25", 3*1000*1000, 15000*1000),
        CreateCountryLabel("Manitoba", "N555002.90 W1005910.90,N553807.20 W0921714.20", 3*1000*1000, 15000*1000),
        CreateCountryLabel("Saskatchewan", "N570946.15 W1092934.20,N532835.90 W1022004.40", 3*1000*1000, 15000*1000),
        CreateCountryLabel("Alberta", "N554333.00 W1190917.65,N545945.70 W1102916.55", 3*1000*1000, 15000*1000),
        CreateCountryLabel("British Columbia", "N584908.60 W1322411.40,N543824.60 W1255855.10,N523144.40 W1222717.45,N502208.25 W1182454.75", 3*1000*1000, 15000*1000),
        CreateCountryLabel("Novia Scotia", "N440613.55 W0654719.60,N444200.10 W0643506.15,N445539.90 W0635146.05,N452330.30 W0620452.50", 3*1000*1000, 15000*1000),
        CreateCountryLabel("New Brunswick", "N474044.20 W0675110.10,N470111.90 W0670422.00,N462907.95 W0661659.25,N455644.90 W0650520.45,N455131.30 W0645312.40", 3*1000*1000, 15000*1000),
        CreateCountryLabel("Newfoundland and Labrador", "N475140.30 W0585621.45,N481603.10 W0565256.05,N484214.70 W0551502.80,N490924.40 W0540620.60", 3*1000*1000, 15000*1000),
      };
      // Added to the geography manager as a single package during the initial load only.
      GeographyManager.AddPackage(new EntityPackage<GeographyEntity>(lines), true);
    }

    /// <summary>
    /// Uses the default scale range: shown from 3,000,000 inclusive up to int.MaxValue exclusive.
    /// </summary>
    private NameLine CreateCountryLabel(string countryName, string concatenatedCoordinates) {
      return CreateCountryLabel(countryName, concatenatedCoordinates, 3*1000*1000, int.MaxValue);
    }

    /// <summary>
    /// The coordinate list is split on commas, and each piece must be in a format accepted by
    /// EarthPosition.Parse. With the bounds used above, Canada is shown at 15,000,000 and up and
    /// its provinces from 3,000,000 up to but excluding 15,000,000, so exactly one of them is shown
    /// at any scale.
    /// </summary>
    private NameLine CreateCountryLabel(string countryName, string concatenatedCoordinates, int minScaleInclusive, int maxScaleExclusive) {
      var positionStrings = concatenatedCoordinates.Split(',');
      var positions = new EarthPosition[positionStrings.Length];
      for (int i = 0; i < positionStrings.Length; i++)
        positions[i] = EarthPosition.Parse(positionStrings[i]);

      var line = new NameLine(new PolylineGeometry(positions), SceneryLabelType.Country, countryName);
      line.SetScales(minScaleInclusive, maxScaleExclusive);

      return line;
    }

    /// <summary>
    ///   Attempts to match the given search text against named entities.
    /// </summary>
    public IEnumerable<Entity> SearchEntities(string searchText) {
      // Enumeration is lazy, so the three checks run only as results are pulled. A full match of
      // one or two letters and one to three digits, such as "ul9", is upper-cased to "UL9" and
      // each matching airway is returned as one merged section.
      if (Regex.IsMatch(searchText, "^([A-Za-z]{1,2})([0-9]{1,3})$")) {
        string upperBase = searchText.ToUpper(CultureInfo.InvariantCulture);
        foreach (var airway in AirwayManager.FindAirways(upperBase))
          yield return CreateMonolithicAirwaySection(airway);
      }

      // TMAs and CTRs: [A-Z]{2,} [0-9]+ (with optional spaces)
      if (Regex.IsMatch(searchText, "^([A-Z]{2,10})([0-9]{1,10})", RegexOptions.IgnoreCase)) {
        foreach (var airspace in AirspaceManager.FindAirspacesByIdentifier(searchText))
          yield return airspace;
      }

      // True only when upper-casing changes the text, that is, when it has a lowercase letter; an
      // all-capitals query never searches spot elevations.
      bool mixedCase = searchText != searchText.ToUpperInvariant();
      var compareInfo = CultureInfo.InvariantCulture.CompareInfo;
      // Requires at least three characters, then matches any spot elevation whose name contains
      // the text, ignoring case and diacritics; unnamed spot elevations are skipped.
      if (mixedCase && searchText.Length >= 3)
        foreach (SpotElevation spotElevation in SpotElevationManager)
          if (spotElevation.Name != null && compareInfo.IndexOf(spotElevation.Name, searchText, CompareOptions.IgnoreNonSpace | CompareOptions.IgnoreCase) != -1)
            yield return spotElevation;
    }

    /// <summary>
    ///   Builds an airway section entity from all of an airway's parts.
    /// </summary>
    private AirwaySection CreateMonolithicAirwaySection(Airway airway) {
      // Joins the points of every section in order and keeps the widest vertical band found. For
      // example, section minimums of 3000 and 5000 and maximums of 10000 and 20000 give 3000 to
      // 20000.
      var points = new List<EarthPosition>();
      // The seeds are chosen so that the first section always replaces them: any real minimum is
      // below 999999, and any maximum is above sea level.
      var minimumLevel = VerticalPosition.Altitude(999999);
      var maximumLevel = VerticalPosition.SeaLevel;
      foreach (var section in airway.Sections) {
        points.AddRange(section.Geometry.Points);
        // Levels are compared through GetAltitude(0), the same argument for every section, so the
        // comparison is consistent across them.
        if (section.MinimumLevel.GetAltitude(0) < minimumLevel.GetAltitude(0))
          minimumLevel = section.MinimumLevel;
        if (section.MaximumLevel.GetAltitude(0) > maximumLevel.GetAltitude(0))
          maximumLevel = section.MaximumLevel;
      }
      // Takes CleverData from the first section, so the airway must have at least one section.
      var monolithicSection = new AirwaySection(new PolylineGeometry(points.ToArray()), minimumLevel, maximumLevel, airway.Sections[0].CleverData);
      // The Airway wraps the merged section under the same identifier; only the section is
      // returned by this method.
      new Airway(airway.Identifier, string.Empty, new AirwaySection[] { monolithicSection });
      return monolithicSection;
    }

    /// <summary>
    ///   Called when the airspace content changes.
    /// </summary>
    private void OnAirspaceChanged(object sender, EventArgs e) {
      // Alterations are cleared before the two managers are notified, so they react to an empty
      // alterations set.
      airspaceAlterationsManager.Clear();
      notamManager.NotifyAirspaceChanged();
      aupManager.NotifyAirspaceChanged();
    }

    /// <summary>
    ///   Raises the ChartsChanged event.
    /// </summary>
    protected virtual void OnChartsChanged(EventArgs e) {
      if (ChartsChanged != null)
        ChartsChanged(this, e);
    }

    /// <summary>
    ///   Raises the PreBackgroundLoad event.
    /// </summary>
    protected virtual void OnPreBackgroundLoad(EventArgs e) {
      if (PreBackgroundLoad != null)
        PreBackgroundLoad(this, e);
    }

    /// <summary>
    ///   Raises the PostBackgroundLoad event.
    /// </summary>
    protected virtual void OnPostBackgroundLoad(EventArgs e) {
      if (PostBackgroundLoad != null)
        PostBackgroundLoad(this, e);
    }

    /// <summary>
    ///   Raises the BackgroundLoadingStatusChanged event.
    /// </summary>
    protected virtual void OnBackgroundLoadingStatusChanged(EventArgs e) {
      if (BackgroundLoadingStatusChanged != null)
        BackgroundLoadingStatusChanged(this, e);
    }

    /// <summary>
    ///   Updates the status of whether or not the IDataManager is currently 
    ///   performing a dataset load.
    /// </summary>
    /// <param name="isBackgroundLoading">
    ///   True if the loader is performing a dataset, false otherwise.
    /// </param>
    /// <param name="status">The new user-presentable status of the manager</param>
    private void SetBackgroundLoadingStatus(bool isBackgroundLoading, string status) {
      // Both fields are set before the event is raised, so handlers read the new values through
      // the properties.
      this.isBackgroundLoading = isBackgroundLoading;
      this.backgroundLoadingStatus = status;

      // A full collection is forced once loading ends, after the large loading pass has finished.
      if (!isBackgroundLoading)
        GC.Collect();

      OnBackgroundLoadingStatusChanged(EventArgs.Empty);
    }

    /// <summary>
    ///   Gets the current background loading status message.
    /// </summary>
    public string BackgroundLoadingStatus {
      get {
        return this.backgroundLoadingStatus;
      }
    }

    /// <summary>
    ///   Gets a value indicating if this manager is currently 
    ///   performing a dataset.
    /// </summary>
    public bool IsBackgroundLoading {
      get {
        return isBackgroundLoading;
      }
    }

    /// <summary>
    ///   Gets the host object.
    /// </summary>
    public IDataManagerHost Host {
      get {
        return host;
      }
    }

    /// <summary>
    ///   Gets the path of the directory containing packaged resources, such 
    ///   as other navigational aid files.
    /// </summary>
    public string PackagedResourcesPath {
      get {
        return packagedResourcesPath;
      }
    }

    /// <summary>
    ///   Gets the chart loader.
    /// </summary>
    public ChartLoader ChartLoader {
      get {
        return chartLoader;
      }
    }

    /// <summary>
    ///   Gets or sets the <see cref="MagneticDeclination"/> object.
    /// </summary>
    public MagneticDeclination MagneticDeclination {
      get {
        return magneticDeclination;
      }
      set {
        // Null is rejected so that the static calculators set below are never given null.
        if (value == null)
          throw new ArgumentNullException("value");
        magneticDeclination = value;
        RadioAid.SetMagneticDeclinationCalculator(magneticDeclination);
        AerodromeLoader.SetMagneticDeclinationCalculator(magneticDeclination);
      }
    }

    /// <summary>
    ///   Gets the map data manager that houses a collection of 
    ///   <see cref="MappedEntity"/>s.
    /// </summary>
    public MapDataManager MapData {
      get {
        return mapDataManager;
      }
    }

    /// <summary>
    ///   Gets the AUP manager.
    /// </summary>
    public AupManager AupManager {
      get {
        return aupManager;
      }
    }

    /// <summary>
    ///   Gets the NOTAM manager.
    /// </summary>
    public NotamManager NotamManager {
      get {
        return notamManager;
      }
    }

    /// <summary>
    ///   Gets the terrain elevation manager.
    /// </summary>
    public TerrainElevationProvider TerrainElevation {
      get {
        return terrainElevation;
      }
      // Replacing the provider does not rebuild a GridMefService that has already been created;
      // that service keeps the provider it was given.
      set {
        if (value == null)
          throw new ArgumentNullException("value");
        terrainElevation = value;
      }
    }

    /// <summary>
    ///   Gets the shared grid MEF service.
    /// </summary>
    public GridMefService MefService {
      // Built on first access from the obstruction, spot elevation and terrain providers current
      // at that moment. The null check is not synchronised across threads.
      get {
        if (mefService == null)
          mefService = new GridMefService(ObstructionManager, SpotElevationManager, TerrainElevation);
        return mefService;
      }
    }

    /// <summary>
    ///   Gets the geography units manager.
    /// </summary>
    public GeographyManager GeographyManager {
      get {
        return geographyManager;
      }
    }

    /// <summary>
    ///   Gets the point geography units manager.
    /// </summary>
    public PointGeographyManager PointGeographyManager {
      get {
        return pointGeographyManager;
      }
    }

    /// <summary>
    ///   Gets the airspace manager.
    /// </summary>
    public AirspaceManager AirspaceManager {
      get {
        return airspaceManager;
      }
    }

    /// <summary>
    ///   Gets the airspace changes manager.
    /// </summary>
    public AirspaceAlterationsManager AirspaceAlterationsManager {
      get {
        return airspaceAlterationsManager;
      }
    }

    /// <summary>
    ///   Gets the airway manager.
    /// </summary>
    public AirwayManager AirwayManager {
      get {
        return airwayManager;
      }
    }

    /// <summary>
    ///   Gets the obstruction manager.
    /// </summary>
    public ObstructionManager ObstructionManager {
      get {
        return obstructionManager;
      }
    }

    /// <summary>
    ///   Gets the spot elevation manager.
    /// </summary>
    public SpotElevation2Manager SpotElevationManager {
      get {
        return spotElevationManager;
      }
    }

    /// <summary>
    ///   Gets the waypoint manager.
    /// </summary>
    public WaypointManager WaypointManager {
      get {
        return waypointManager;
      }
    }

    /// <summary>
    ///   Informs the environment that custom data have changed.
    /// </summary>
    public void NotifyCustomDataChanged() {
      // Runs synchronously on the caller's thread. The previous custom package is always unloaded
      // first, so that reloading does not duplicate custom entities.
      bool mapChanged = false;

      if (customPackage != null) {
        chartLoader.UnloadChart(customPackage);
        this.customPackage = null;
        mapChanged = true;
      }

      // Returns true whenever any custom file exists, even if none of them produced a package.
      if (LoadCustomData(customDataPath))
        mapChanged = true;

      if (mapChanged) {
        // MappedEntitiesChanged is raised only if some manager reports new entities, but radio
        // services and ChartsChanged run whenever anything was unloaded or loaded.
        if (PerformPostLoadTasks())
          MapData.RaiseMappedEntitiesChanged();
        AirspaceManager.PopulateRadioServices(WaypointManager.AerodromeManager);
        OnChartsChanged(EventArgs.Empty);
      }
    }

    /// <summary>
    ///   Retrieves the names of all the custom data files in the given directory.
    /// </summary>
    public static string[] GetCustomDataFiles(string path) {
      // Returns an empty array when the directory does not exist. An IOException part way through
      // returns whatever names were gathered up to that point.
      var fileList = new List<string>();

      try {
        if (FileSystem.DirectoryExists(path)) {
          // Any data in these extensions is available to PelroZo.
          fileList.AddRange(FileSystem.GetFiles(path, "*.airfields.csv"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.airfields.frequencies.csv"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.airfields.runways.csv"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.obstructions.csv"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.radioaids.csv"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.irps.csv"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.vrps.csv"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.airspace"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.binaryairspace"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.airways"));
          fileList.AddRange(FileSystem.GetFiles(path, "*.airfields.xml"));
        }
      } catch (IOException) { }

      return fileList.ToArray();
    }

    /// <summary>
    ///   Loads the custom data in the given directory.
    /// </summary>
    /// <returns>Whether any custom data was loaded.</returns>
    private bool LoadCustomData(string path) {
      // Each file is opened, parsed by LoadDataFileContents with no embedded file and user set to
      // true, and then closed. A file that matches no loader branch, or fails to parse, yields
      // null and is skipped.
      var files = GetCustomDataFiles(path);
      if (files.Length == 0)
        return false;

      var environment = new ChartLoadingEnvironment();
      // Collects every loaded package so that NotifyCustomDataChanged can later unload them as one
      // unit through the chart loader.
      var customFile = new LoadedChartFile(null);

      foreach (var filePath in files) {
        using (var stream = FileSystem.OpenReadStream(filePath)) {
          var package = LoadDataFileContents(null /*no manual open access*/, Path.GetFileName(filePath), stream, environment, true);

          if (package != null) {
            customFile.EntityPackages.Add(package);
            // Packages are routed to their managers as they are loaded, and the managers'
            // post-load tasks run later in PerformPostLoadTasks.
            LoadOrUnloadEntityPackage(package, true);
          }
        }
      }

      this.customPackage = customFile;
      return true;
    }

    /// <summary>
    ///   Displays the specified status on a background loading bar.
    /// </summary>
    public void BackgroundLoadStatusStart(string status) {
      // Only queues the change; SetBackgroundLoadingStatus and its event run when the host
      // processes the operation.
      host.EnqueueOperation(delegate {
        SetBackgroundLoadingStatus(true, status);
      });
    }

    /// <summary>
    ///   Hides the background loading bar.
    /// </summary>
    public void BackgroundLoadStatusFinish() {
      host.EnqueueOperation(delegate {
        SetBackgroundLoadingStatus(false, string.Empty);
      });
    }

    /// <summary>
    ///   Gets a value indicating whether the initial (embedded) chart loading operations have 
    ///   been performed.
    /// </summary>
    public bool InitialLoadCompleted {
      get {
        return initialLoadCompleted;
      }
    }

    /// <summary>
    ///   Loads the embedded chart files on a background thread.
    /// </summary>
    public void PerformInitialChartLoad() {
      // A second call throws. If a chart load is already running, the flag is still set but
      // NotifyChartFilesChanged returns without loading.
      if (initialLoadCompleted)
        throw new InvalidOperationException();
      initialLoadCompleted = true;
      NotifyChartFilesChanged(initial: true);
    }

    /// <summary>
    ///   Loads the On-Demand chart files on a background thread.
    /// </summary>
    public void NotifyChartFilesChanged() {
      NotifyChartFilesChanged(initial: false);
    }

    /// <summary>
    ///   The internal implementation of <see cref="NotifyChartFilesChanged()"/>.
    /// </summary>
    private void NotifyChartFilesChanged(bool initial) {
      // At most one loading thread exists at a time, and requests made while one is running are
      // dropped rather than queued.
      if (loadingCharts)
        return; // already loading the charts in a great big mess
      loadingCharts = true;
      // A background thread, so it does not keep the process alive; the boxed initial flag is
      // passed to AnalyseCharts through Start.
      var analyzer = new Thread(AnalyseCharts) { Name = "Chart Loading", IsBackground = true };
      // non-initial load will be started around idle time, but we don't want foreground work being held back by one step
      if (!initial) analyzer.Priority = ThreadPriority.BelowNormal;
      analyzer.Start(initial);
    }

    /// <summary>
    ///   Performs the latest tasks to actually insert new geographical entities into the 
    ///   managers.
    /// </summary>
    /// <returns>True if new entities were added to any manager, false otherwise.</returns>
    private bool PerformPostLoadTasks() {
      // Each manager is asked separately rather than through a short-circuiting ||, so every
      // manager runs its tasks even after an earlier one has reported new entities.
      bool success = false;
      if (this.WaypointManager.PerformPostLoadTasks())
        success = true;
      if (obstructionManager.PerformPostPackageLoadTasksForegroundThread())
        success = true;
      if (spotElevationManager.PerformPostPackageLoadTasksForegroundThread())
        success = true;
      if (airspaceManager.PerformPostPackageLoadTasksForegroundThread())
        success = true;
      if (geographyManager.PerformPostPackageLoadTasksForegroundThread())
        success = true;
      if (pointGeographyManager.PerformPostPackageLoadTasksForegroundThread())
        success = true;
      if (airwayManager.PerformPostPackageLoadTasksForegroundThread())
        success = true;
      return success;
    }

    /// <summary>
    ///   The method that waits for the charts to analyze and then notifes the 
    ///   controller.
    /// </summary>
    private void AnalyseCharts(object p) {
      // Order matters: the queued status start comes first, then, for the initial load only, the
      // base geography, borders, country labels and passes, then the chart loader, then custom
      // data, and finally the queued post-load operation and status finish.
      bool initial = (bool)p;
      BackgroundLoadStatusStart("");
      var loadingEnvironment = new ChartLoadingEnvironment();
      if (initial) {
        OnPreBackgroundLoad(EventArgs.Empty);

        EntityPackage<GeographyEntity> geographyPackage = null;
        var worldSkgPath = Path.Combine(PackagedResourcesPath, "world.skg");
        // Any failure reading world.skg is swallowed and leaves the package null, so a missing or
        // unreadable file simply skips the world terrain.
        try {
          if (FileSystem.FileExists(worldSkgPath)) {
            using (var stream = FileSystem.OpenReadStream(worldSkgPath))
              geographyPackage = SkgLoader.LoadGeography("WORLD.SKG", stream, loadingEnvironment);
          }
        } catch { }
        if (geographyPackage != null)
          GeographyManager.AddWorldTerrain(geographyPackage, true);

        // Add the borders from geoborders.skg, if present
        EntityPackage<GeographyEntity> bordersPackage = null;
        var borders = Path.Combine(PackagedResourcesPath, "geoborders.skg");
        try {
          // This file is read through System.IO directly rather than through FileSystem, and any
          // error is likewise ignored.
          if (File.Exists(borders)) {
            using (var stream = File.OpenRead(borders)) {
              bordersPackage = ShapeGeographyLoader.ReadBinaryGeography(Path.GetFileName(borders), stream, SphereRegion.Empty, float.NaN, loadingEnvironment, false);
            }
          }
        } catch { }
        if (bordersPackage != null)
          GeographyManager.AddPackage(bordersPackage, true);

        // Add country names and outlines
        AddCountryNameLines();

        // Add mountain passes
        AddMountainPasses();
      }

      // perform the chart loaders
      bool chartsChanged = ChartLoader.PerformChartLoad(loadingEnvironment);
      // perform the custom data loaders
      if (initial && customDataPath.Length != 0 && FileSystem.DirectoryExists(customDataPath))
        LoadCustomData(customDataPath);

      // The initial load always queues the post-load work, even if the chart loader reports no
      // change, because base geography and custom data may have been added.
      if (chartsChanged || initial) {
        // Post-load tasks, radio-service population and ChartsChanged are run through the host
        // rather than on this thread.
        host.EnqueueOperation(delegate {
          if (PerformPostLoadTasks())
            MapData.RaiseMappedEntitiesChanged();

          AirspaceManager.PopulateRadioServices(WaypointManager.AerodromeManager);
          OnChartsChanged(EventArgs.Empty);
        });
      }

      BackgroundLoadStatusFinish();

      // Cleared before PostBackgroundLoad is raised, so a handler of that event can start another
      // load.
      loadingCharts = false;
      if (initial)
        OnPostBackgroundLoad(EventArgs.Empty);
    }

    /// <summary>
    /// Empty packages are ignored. The package's concrete type selects the manager, and add chooses
    /// between AddPackage and RemovePackage, so unloading must pass the same package object with
    /// the same Filename it was loaded with.
    /// </summary>
    public void LoadOrUnloadEntityPackage(EntityPackageBase dataPackage, bool add) {
      if (dataPackage.EntityCount == 0) return;

      var pointGeography = dataPackage as EntityPackage<PointGeography>;
      if (pointGeography != null) {
        if (add) PointGeographyManager.AddPackage(pointGeography, true);
        else PointGeographyManager.RemovePackage(pointGeography, true);
      }

      var geography = dataPackage as EntityPackage<GeographyEntity>;
      if (geography != null) {
        // The .LAND.SKG test must come before the general .SKG test, which would also match. For
        // example, "alps.land.skg" becomes local terrain, while "alps.shapes.skg" goes to
        // AddPackage; a geography package ending in neither suffix reaches no manager.
        if (dataPackage.Filename.EndsWith(".LAND.SKG", StringComparison.InvariantCultureIgnoreCase)) {
          if (add) GeographyManager.AddLocalTerrain(geography, true);
          else GeographyManager.RemoveLocalTerrain(geography, true);
        } else if (dataPackage.Filename.EndsWith(".SKG", StringComparison.InvariantCultureIgnoreCase) || dataPackage.Filename.EndsWith(".SKG2", StringComparison.InvariantCultureIgnoreCase)) {
          if (add) GeographyManager.AddPackage(geography, true);
          else GeographyManager.RemovePackage(geography, true);
        }
      }

      var spotElevation = dataPackage as EntityPackage<SpotElevation>;
      if (spotElevation != null) {
        if (add) SpotElevationManager.AddPackage(spotElevation, true);
        else SpotElevationManager.RemovePackage(spotElevation, true);
      }

      var airspace = dataPackage as EntityPackage<AirspaceEntity>;
      if (airspace != null) {
        if (add) AirspaceManager.AddPackage(airspace, true);
        else AirspaceManager.RemovePackage(airspace, true);
      }

      var airways = dataPackage as ExtraDataPackage<Airway>;
      if (airways != null) {
        if (add) AirwayManager.AddPackage(airways, true);
        else AirwayManager.RemovePackage(airways, true);
      }

      var aerodrome = dataPackage as EntityPackage<Aerodrome>;
      if (aerodrome != null) {
        if (add) WaypointManager.AerodromeManager.AddPackage(aerodrome, true);
        else WaypointManager.AerodromeManager.RemovePackage(aerodrome, true);
      }

      var obstruction = dataPackage as EntityPackage<Obstruction>;
      if (obstruction != null) {
        if (add) ObstructionManager.AddPackage(obstruction, true);
        else ObstructionManager.RemovePackage(obstruction, true);
      }

      var town = dataPackage as EntityPackage<Town>;
      if (town != null) {
        if (add) WaypointManager.TownManager.AddPackage(town, true);
        else WaypointManager.TownManager.RemovePackage(town, true);
      }

      var radioAid = dataPackage as EntityPackage<RadioAid>;
      if (radioAid != null) {
        if (add) WaypointManager.RadioAidManager.AddPackage(radioAid, true);
        else WaypointManager.RadioAidManager.RemovePackage(radioAid, true);
      }

      var visualReportingPoint = dataPackage as EntityPackage<VisualReportingPoint>;
      if (visualReportingPoint != null) {
        if (add) WaypointManager.VisualReportingPointManager.AddPackage(visualReportingPoint, true);
        else WaypointManager.VisualReportingPointManager.RemovePackage(visualReportingPoint, true);
      }

      var instrumentReportingPoint = dataPackage as EntityPackage<InstrumentReportingPoint>;
      if (instrumentReportingPoint != null) {
        if (add) WaypointManager.InstrumentReportingPointManager.AddPackage(instrumentReportingPoint, true);
        else WaypointManager.InstrumentReportingPointManager.RemovePackage(instrumentReportingPoint, true);
      }
    }

    /// <summary>
    /// Picks a loader from the file name's suffix, ignoring case; a name matching no branch returns
    /// null.
    /// </summary>
    public EntityPackageBase LoadDataFileContents(ChartFileEmbeddedFile file, string filename, Stream stream, ChartLoadingEnvironment loadingEnvironment, bool user) {
      // Returns null after Dispose without reading the stream.
      if (disposed)
        return null;

      int tick = Environment.TickCount;
      try {
        EntityPackageBase package = null;

        // The .POINTS.SKG and .SHAPES.SKG tests must precede the general .SKG test, since those
        // names also end in .SKG.
        if (filename.EndsWith(".POINTS.SKG", StringComparison.InvariantCultureIgnoreCase)) {
          package = PointGeographyLoader.ReadBinaryGeography(filename, stream, SphereRegion.Empty, loadingEnvironment);
        } else if (filename.EndsWith(".SHAPES.SKG", StringComparison.InvariantCultureIgnoreCase)) {
          package = ShapeGeographyLoader.ReadBinaryGeography(filename, stream, SphereRegion.Empty, float.NaN /*no lowest lod*/, loadingEnvironment, tileOptimized: false);
        } else if (filename.EndsWith(".SKG", StringComparison.InvariantCultureIgnoreCase) || filename.EndsWith(".SKG2", StringComparison.InvariantCultureIgnoreCase)) {
          package = SkgLoader.LoadGeography(filename, stream, loadingEnvironment);
        } else if (filename.EndsWith(".SPOTELEVATIONS2", StringComparison.InvariantCultureIgnoreCase)) {
          package = SpotElevationLoader.LoadSpotElevations2(stream, loadingEnvironment);
        } else if (filename.EndsWith(".AIRSPACE", StringComparison.InvariantCultureIgnoreCase)) {
          package = AirspaceLoader.LoadData(stream);
        } else if (filename.EndsWith(".AIRWAYS", StringComparison.InvariantCultureIgnoreCase)) {
          package = AirwayLoader.LoadAirways(stream);
        } else if (filename.EndsWith(".BINARYROUTES", StringComparison.InvariantCultureIgnoreCase)) {
          package = AirwayLoader.LoadBinaryAirwaysNew(stream);
        } else if (filename.EndsWith(".BINARYAIRSPACE", StringComparison.InvariantCultureIgnoreCase)) {
          package = AirspaceLoader.LoadBinaryData(stream);
        } else if (filename.EndsWith(".AIRFIELDS.BIN", StringComparison.InvariantCultureIgnoreCase)) {
          package = AerodromeLoader.LoadAirfieldsFromBinary(file, stream);
        } else if (filename.EndsWith(".AIRFIELDS.XML", StringComparison.InvariantCultureIgnoreCase)) {
          package = AerodromeLoader.LoadAirfieldsFromXml(stream);
        } else if (filename.EndsWith(".OBSTRUCTIONS.CSV", StringComparison.InvariantCultureIgnoreCase)) {
          package = ObstructionLoader.LoadObstructions(stream);
        } else if (filename.EndsWith(".BINARYOBSTRUCTIONS", StringComparison.InvariantCultureIgnoreCase)) {
          package = ObstructionLoader.LoadBinaryObstructions(stream);
        } else if (filename.EndsWith(".TOWNS", StringComparison.InvariantCultureIgnoreCase)) {
          package = TownLoader.LoadTowns(stream, loadingEnvironment);
        } else if (filename.EndsWith(".RADIOAIDS.CSV", StringComparison.InvariantCultureIgnoreCase)) {
          package = RadioAidLoader.LoadRadioAids(stream, MagneticDeclination);
        } else if (filename.EndsWith(".IRPS.CSV", StringComparison.InvariantCultureIgnoreCase)) {
          package = InstrumentReportingPointLoader.LoadInstrumentReportingPoints(stream);
        } else if (filename.EndsWith(".VRPS.CSV", StringComparison.InvariantCultureIgnoreCase)) {
          package = VisualReportingPointLoader.LoadReportingPointsFromCsv(stream);
        } else if (filename.EndsWith(".IRPS.BIN", StringComparison.InvariantCultureIgnoreCase)) {
          package = InstrumentReportingPointLoader.LoadIrpsFromBinary(stream);
        } else if (filename.EndsWith(".VRPS.BIN", StringComparison.InvariantCultureIgnoreCase)) {
          package = VisualReportingPointLoader.LoadVrpsFromBinary(stream, loadingEnvironment);
        } else if (filename.EndsWith(".WAYPOINTS.BIN", StringComparison.InvariantCultureIgnoreCase)) {
          package = VisualReportingPointLoader.LoadVrpsFromBinary(stream, loadingEnvironment);
        }

        // Filename is stored so that LoadOrUnloadEntityPackage can route geography by suffix, and
        // User records whether the package came from the custom directory.
        if (package != null) {
          package.Filename = filename;
          package.User = user;

          return package;
        }
      } catch {
        // Any parsing exception yields null, so a bad file is skipped; it is rethrown only when a
        // debugger is attached.
        if (System.Diagnostics.Debugger.IsAttached) throw;
      } finally {
        tick = Environment.TickCount - tick;
      }
      return null;
    }

    /// <summary>
    ///   Releases the terrain elevation provider.
    /// </summary>
    void IDisposable.Dispose() {
      // Only the terrain provider is released, and only if it implements IDisposable; a second
      // call does nothing.
      if (!disposed) {
        IDisposable terrainDisposable = this.TerrainElevation as IDisposable;
        if (terrainDisposable != null)
          terrainDisposable.Dispose();
        disposed = true;
      }
    }
  }
}
