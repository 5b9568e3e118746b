/*
 * Holds the settings for one import run: whether merging and parallel importing are allowed, an
 * optional progress reporter and a cancellation token, all set at construction.
 */
using GALMEZA.CommonModels.Interfaces.Progress;

namespace GALMEZA.TestExecutive.Importing.Models;

public class ImportingOptions
{
    public bool CanMerge { get; init; }
    public bool CanImportAsParallel { get; }
    public IProgressReporter? ProgressReporter { get; }
    public CancellationToken CancellationToken { get; }

    public ImportingOptions(bool canMerge, bool canImportAsParallel, IProgressReporter? progressReporter = null,
                            CancellationToken? cancellationToken = default)
    {
        this.ProgressReporter = progressReporter;
        // A null token falls back to CancellationToken.None, so CancellationToken is always a
        // usable token.
        this.CancellationToken = cancellationToken ?? CancellationToken.None;
        this.CanMerge = canMerge;
        this.CanImportAsParallel = canImportAsParallel;
    }

    /// <summary>
    /// Shared instance that allows merge and parallel import with no progress reporter; CanMerge is
    /// init-only, so it can only be set while an instance is created.
    /// </summary>
    public static readonly ImportingOptions DefaultOptions = new ImportingOptions(canMerge: true, canImportAsParallel: true, cancellationToken: CancellationToken.None);
}
