using System;
using System.Linq;

using GALMEZA.TestExecutive.Core.Models.Tests;
using GALMEZA.TestExecutive.Tests.Models;

namespace GALMEZA.TestExecutive.Tests.Helpers;

public static class TestMethodContextExtensions
{
    /// <summary>
    /// Gets the active VirtualNest-group selector bound to the current execution context.
    /// </summary>
    public static string? GetCurrentGroupKey(this TestMethodResourceContainer methods)
    {
        ArgumentNullException.ThrowIfNull(methods);

        // Returns null when the status container leads to no panel.
        return PanelWorkerStatus.GetPanel(methods.TestStatusContainer)?.CurrentGroupKey;
    }

    /// <summary>
    /// Gets the VirtualNest context bound to the current execution context.
    /// </summary>
    public static VirtualNestContext? GetCurrentVirtualNest(
        this TestMethodResourceContainer methods)
    {
        ArgumentNullException.ThrowIfNull(methods);

        // A container without a VirtualNest index is not bound to a unit, so there is no context
        // to find.
        if (methods.VirtualNestIndex is not int virtualNestIndex)
        {
            return null;
        }

        // SingleOrDefault throws if two nests share the index and yields null when none matches.
        return PanelWorkerStatus.GetPanel(methods.TestStatusContainer)?.VirtualNests
            .SingleOrDefault(unit => unit.VirtualNestIndex == virtualNestIndex);
    }
}
