namespace Garvelix.Aviation {
  /// <summary>
  ///   A data file embedded, uncompressed, in a chart file.
  /// </summary>
  public class ChartFileEmbeddedFile {
    private LoadedChartFile chart;
    private string name;
    private long length;
    private long contentOffset;

    /// <summary>
    ///   Constructor.
    /// </summary>
    public ChartFileEmbeddedFile(LoadedChartFile chart, string name, long length, long contentOffset) {
      this.chart = chart;
      this.name = name;
      this.length = length;
      this.contentOffset = contentOffset;
    }

    /// <summary>
    ///   Gets the chart file that holds this file.
    /// </summary>
    public LoadedChartFile Chart {
      get {
        return chart;
      }
    }

    /// <summary>
    ///   Gets the name of the file, whose suffix tells its format.
    /// </summary>
    public string Name {
      get {
        return name;
      }
    }

    /// <summary>
    ///   Gets the length of the file in bytes.
    /// </summary>
    public long Length {
      get {
        return length;
      }
    }

    /// <summary>
    ///   Gets the offset of the file's content from the start of the chart file.
    /// </summary>
    public long ContentOffset {
      get {
        return contentOffset;
      }
    }
  }
}
