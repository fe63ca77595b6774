namespace Garvelix.Aviation {
  /// <summary>
  ///   A data file embedded, uncompressed, in a chart file.
  /// </summary>
  public class ChartFileEmbeddedFile {
    private LoadedChartFile chart;
    /// <summary>
    /// Absolute position in the chart file: where the header ends plus the lengths of the files
    /// before this one. For example, 100 + 40 = 140 for the second of two files.
    /// </summary>
    private long contentOffset;

    /// <summary>
    ///   Constructor.
    /// </summary>
    public ChartFileEmbeddedFile(LoadedChartFile chart, long contentOffset) {
      this.chart = chart;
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
    ///   Gets the offset of the file's content from the start of the chart file.
    /// </summary>
    public long ContentOffset {
      get {
        return contentOffset;
      }
    }
  }
}
