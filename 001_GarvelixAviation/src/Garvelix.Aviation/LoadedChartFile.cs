using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
  /// <summary>
  ///   A chart file whose data files have been loaded, with the entity packages they gave.
  /// </summary>
  public class LoadedChartFile {
    /// <summary>
    /// Null marks the custom data files rather than a chart file.
    /// </summary>
    private string filename;
    /// <summary>
    /// The property exposes this list itself, so changes made through it are seen by every holder.
    /// </summary>
    private List<EntityPackageBase> entityPackages;

    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="filename">The path of the chart file, or null for the custom data files.</param>
    public LoadedChartFile(string filename) {
      this.filename = filename;
      this.entityPackages = new List<EntityPackageBase>();
    }

    /// <summary>
    ///   Gets the path of the chart file, or null for the custom data files.
    /// </summary>
    public string Filename {
      get {
        return filename;
      }
    }

    /// <summary>
    ///   Gets the entity packages loaded from the file.
    /// </summary>
    public List<EntityPackageBase> EntityPackages {
      get {
        return entityPackages;
      }
    }
  }
}
