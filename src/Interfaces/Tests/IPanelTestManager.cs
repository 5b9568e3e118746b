/*
 * Declares the panel-level test manager contract. It combines general test management, resources,
 * status reporting, step debugging and status storage with a panel lifecycle: begin with serial
 * codes, run actions per virtual nest, finalize to a result, and reset.
 */
using System;
using System.Collections.Generic;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Tests.Interfaces;
using GALMEZA.TestExecutive.Tests.Models;

namespace GALMEZA.TestExecutive.Interfaces.Tests;

public interface IPanelTestManager : ITestManager,
    ITestMethodsResources, ITestScriptStatusReporter, IStepSequenceDebugger, ITestStatusContainer
{
    /// <summary>
    /// Panel-level runtime context. Available after BeginPanel() has been called.
    /// </summary>
    PanelContext? Panel { get; }
    /// <summary>
    /// Nullable, so callers must handle the case where no panel result is held.
    /// </summary>
    PanelResult? LastPanelResult { get; }
    PanelContext BeginPanel(IReadOnlyList<string> serialCodes);
    void ExecuteWithVirtualNestResources(int virtualNestIndex, Action action);
    PanelResult FinalizePanel();
    void ResetPanel();
}
