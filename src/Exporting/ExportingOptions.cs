using GALMEZA.CommonModels.Interfaces.Progress;
using System.Threading;

namespace GALMEZA.TestExecutive.Exporting
{
    /// <summary>
    /// How an exporter runs: in parallel or one item after another, with an optional progress
    /// reporter and a cancellation token.
    /// </summary>
    public class ExportingOptions
    {
        /// <summary>
        /// Whether several items may be written at once.
        /// </summary>
        public bool CanExportAsParallel { get; }

        /// <summary>
        /// The progress reporter handed to the exporter, or null.
        /// </summary>
        public IProgressReporter? ProgressReporter { get; }

        /// <summary>
        /// Stops the export before the next item when cancelled.
        /// </summary>
        public CancellationToken CancellationToken { get; }

        /// <summary>
        /// A null cancellation token falls back to CancellationToken.None.
        /// </summary>
        public ExportingOptions(bool canExportAsParallel, IProgressReporter? progressReporter = null,
                                CancellationToken? cancellationToken = default)
        {
            this.CanExportAsParallel = canExportAsParallel;
            this.ProgressReporter = progressReporter;
            this.CancellationToken = cancellationToken ?? CancellationToken.None;
        }

        /// <summary>
        /// Shared instance: parallel export is on, with no progress reporting and no cancellation.
        /// </summary>
        public static readonly ExportingOptions DefaultOptions = new ExportingOptions(canExportAsParallel: true, cancellationToken: CancellationToken.None);
    }
}
