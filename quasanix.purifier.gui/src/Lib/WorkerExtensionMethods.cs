/*
 * Blocks the calling thread, polling every 100 ms until the worker reports completion; it has no
 * timeout.
 */
using quasanix.purifier_api.tasks;
using System.Threading.Tasks;

namespace quasanix.purifier.gui.Lib {
  /// <summary>
  /// Extension methods for Worker
  /// </summary>
  public static class WorkerExtensionMethods {
    internal static void WaitForWorkerToFinish(this Worker worker) {
      while (!worker.IsCompleted) {
        Task.Delay(100).Wait();
      }
    }
  }
}
