/*
 * Adds script-specific import settings to ImportingOptions: whether the items are states and
 * whether only needed data table rows are loaded. Both constructors pass true for merging to the
 * base; the first copies parallelism, progress reporter and token from an existing options object.
 */
using GALMEZA.CommonModels.Interfaces.Progress;

namespace GALMEZA.TestExecutive.Importing.Models;

public class ScriptImportingOptions : ImportingOptions
{
    public bool AreStates { get; set; } // se true abbiamo che stiamo importando state
    public bool LoadOnlyNeededDtRows { get; set; }

    /// <summary>
    /// The null check sits in the first argument that reads basedOn, so it throws
    /// ArgumentNullException before ProgressReporter is read.
    /// </summary>
    public ScriptImportingOptions(bool isState, bool loadOnlyNeededDtRows, ImportingOptions basedOn) : this(
        isState: isState,
        loadOnlyNeededDtRows: loadOnlyNeededDtRows,

        canImportAsParallel: (basedOn ?? throw new ArgumentNullException(nameof(basedOn))).CanImportAsParallel,
        progressReporter: basedOn.ProgressReporter,
        cancellationToken: basedOn.CancellationToken)
    {
    }

    public ScriptImportingOptions(bool isState, bool loadOnlyNeededDtRows, bool canImportAsParallel, IProgressReporter? progressReporter = null,
                                  CancellationToken? cancellationToken = default) : base(true, canImportAsParallel: canImportAsParallel,
                                                                                         progressReporter: progressReporter,
                                                                                         cancellationToken: cancellationToken)
    {
        this.AreStates = isState;
        this.LoadOnlyNeededDtRows = loadOnlyNeededDtRows;
    }

    /// <summary>
    /// Hides the base DefaultOptions with a default for non-state scripts that loads only needed
    /// rows and allows parallel import.
    /// </summary>
    public static new readonly ScriptImportingOptions DefaultOptions = new ScriptImportingOptions(isState: false, loadOnlyNeededDtRows: true, canImportAsParallel: true,
                                                                                                  cancellationToken: CancellationToken.None);
}
