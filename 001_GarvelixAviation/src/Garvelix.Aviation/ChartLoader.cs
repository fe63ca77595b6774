using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Aviation.Loaders;

namespace Garvelix.Aviation {
  /// <summary>
  ///   Loads the chart files (*.gxchart) of the charts folder into the <see cref="DataManager"/>.
  /// </summary>
  /// <remarks>
  ///   A chart file holds named data files, each stored uncompressed: the four ASCII bytes "GXCH", 
  ///   the number of files (Int32), then for each file its name (a <see cref="BinaryWriter"/> 
  ///   string) and length (Int64), then the files' contents one after the other, in the same order.
  /// </remarks>
  public class ChartLoader {
    private const string ChartFilePattern = "*.gxchart";
    private const int Signature = 0x48435847; // "GXCH"

    private DataManager dataManager;
    private string chartsTerrainPath;
    private Dictionary<string, LoadedChartFile> loadedCharts;

    /// <summary>
    ///   Constructor.
    /// </summary>
    public ChartLoader(DataManager dataManager, string chartsTerrainPath) {
      this.dataManager = dataManager;
      this.chartsTerrainPath = chartsTerrainPath;
      this.loadedCharts = new Dictionary<string, LoadedChartFile>();
    }

    /// <summary>
    ///   Loads the chart files that were added to the charts folder and unloads those that were 
    ///   removed from it.
    /// </summary>
    /// <returns>Whether any chart was loaded or unloaded.</returns>
    public bool PerformChartLoad(ChartLoadingEnvironment loadingEnvironment) {
      var files = FileSystem.GetFiles(chartsTerrainPath, ChartFilePattern);
      bool changed = false;

      // A copy is walked because UnloadChart removes entries from the dictionary being enumerated.
      // Removed charts are unloaded before new ones are loaded.
      foreach (var chart in new List<LoadedChartFile>(loadedCharts.Values)) {
        // An exact string match, so a path that differs only in case counts as removed and is
        // loaded again.
        if (Array.IndexOf(files, chart.Filename) == -1) {
          UnloadChart(chart);
          changed = true;
        }
      }

      foreach (var filename in files) {
        if (!loadedCharts.ContainsKey(filename)) {
          LoadChart(filename, loadingEnvironment);
          changed = true;
        }
      }
      return changed;
    }

    /// <summary>
    ///   Loads every data file embedded in the given chart file.
    /// </summary>
    private void LoadChart(string filename, ChartLoadingEnvironment loadingEnvironment) {
      var chart = new LoadedChartFile(filename);
      // Recorded before reading, so a file with a wrong signature or a read error still counts as
      // loaded and is not retried on each pass until it leaves the folder.
      loadedCharts.Add(filename, chart);
      try {
        using (var stream = FileSystem.OpenReadStream(filename))
        using (var reader = new BinaryReader(stream, Encoding.UTF8)) {
          if (reader.ReadInt32() != Signature)
            return;

          var names = new string[reader.ReadInt32()];
          var lengths = new long[names.Length];
          for (int i = 0; i < names.Length; i++) {
            names[i] = reader.ReadString();
            lengths[i] = reader.ReadInt64();
          }

          // Contents start right after the header. Each file's offset is this position plus the
          // lengths of the files listed before it.
          long contentOffset = stream.Position;
          for (int i = 0; i < names.Length; i++) {
            var file = new ChartFileEmbeddedFile(chart, contentOffset);
            contentOffset += lengths[i];

            // Each file is read whole into memory, in header order, which the stream position must
            // follow.
            using (var content = new MemoryStream(reader.ReadBytes((int)lengths[i]), false)) {
              var package = dataManager.LoadDataFileContents(file, names[i], content, loadingEnvironment, false);
              if (package != null) {
                chart.EntityPackages.Add(package);
                dataManager.LoadOrUnloadEntityPackage(package, true);
              }
            }
          }
        }
      } catch (IOException) {
        // a truncated or unreadable chart keeps the data files read so far
      }
    }

    /// <summary>
    ///   Removes the entities of the given chart (or custom data) file from the managers.
    /// </summary>
    public void UnloadChart(LoadedChartFile chart) {
      // Custom data has a null filename and is never in the dictionary.
      if (chart.Filename != null)
        loadedCharts.Remove(chart.Filename);
      foreach (var package in chart.EntityPackages)
        dataManager.LoadOrUnloadEntityPackage(package, false);
      // Cleared, so a second unload of the same chart does nothing.
      chart.EntityPackages.Clear();
    }
  }
}
