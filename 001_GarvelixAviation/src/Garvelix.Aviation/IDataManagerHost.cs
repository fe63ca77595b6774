using System;

namespace Garvelix.Aviation {
  /// <summary>
  ///   The application that hosts a <see cref="DataManager"/>: it receives the results of the 
  ///   background chart loading.
  /// </summary>
  public interface IDataManagerHost {
    /// <summary>
    ///   Queues an operation to be run on the host's own thread, after all the operations 
    ///   queued before it.
    /// </summary>
    void EnqueueOperation(Action operation);
  }
}
