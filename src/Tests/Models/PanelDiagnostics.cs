/*
 * Tags log events with panel diagnostics through Serilog's LogContext. Push adds execution-wide
 * properties, PushWorker adds the properties of one unit, and PushPhase sets only the phase. Each
 * call returns an IDisposable that removes its properties when disposed, so calls are nested in
 * using scopes. An inner push of Phase shadows the outer value until it is disposed.
 */
using System;
using System.Linq;
using GALMEZA.TestExecutive.Core.Barcode;
using Serilog.Context;
using Serilog.Core.Enrichers;

namespace GALMEZA.TestExecutive.Tests.Models;

internal static class PanelDiagnostics
{
    private const string ExecutionId = "PanelExecutionId";
    private const string Nest = "Nest";
    private const string ScriptId = "ScriptId";
    private const string Portion = "Portion";
    private const string Root = "UnitRootStepId";
    private const string Debug = "IsDebugExecution";
    private const string Unit = "UnitIndex";
    private const string VirtualNest = "VirtualNestIndex";
    private const string Serial = "SerialCode";
    private const string Phase = "Phase";

    /// <summary>
    /// The false argument turns off destructuring, so each value is logged as a scalar.
    /// </summary>
    internal static IDisposable Push(ResolvedPanelScan scan, int nest, PanelExecutionPlan plan) { return LogContext.Push(new PropertyEnricher[]
        {
            new(ExecutionId,scan.ExecutionId,false),
            new(Nest,nest,false),
            new(ScriptId,scan.ScriptId,false),
            new(Portion,plan.Portion,false),
            new(Root,plan.UnitRootStepId,false),
            new(Debug,scan.IsDebugExecution,false),
            new(Phase,PanelDiagnosticPhase.Execution,false)});
    }

    /// <summary>
    /// Both lookups use Single, so the call throws unless exactly one unit in the scan has the
    /// given VirtualNest index.
    /// </summary>
    internal static IDisposable PushWorker(ResolvedPanelScan scan, int index) { return LogContext.Push(new PropertyEnricher[]
        {
            new(Unit,scan.Units.Single(unit=>unit.VirtualNestIndex==index).UnitIndex,false),
            new(VirtualNest,index,false),
            new(Serial,scan.Units.Single(unit=>unit.VirtualNestIndex==index).SerialCode,false),
            new(Phase,PanelDiagnosticPhase.Unit,false)});
    }

    internal static IDisposable PushPhase(PanelDiagnosticPhase phase)
    {
        return LogContext.PushProperty(Phase, phase);
    }
}
