using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;

namespace GALMEZA.TestExecutive.Tests.Models;

/// <summary>
/// The inspection tree of one state request: a root naming the request, the steps built from its
/// evidence by step id, and the result rows of the last evidence shown.
/// </summary>
internal sealed class InspectionStatePresentation
{
    /// <summary>
    /// Gets the root step that names the request.
    /// </summary>
    public Step Root { get; init; }

    /// <summary>
    /// Gets the state steps shown under the root, by step id.
    /// </summary>
    public Dictionary<int, Step> Steps { get; } = new();

    /// <summary>
    /// Gets or sets the evidence the rows were built from.
    /// </summary>
    public InspectionStateEvidence Evidence { get; set; }

    /// <summary>
    /// Gets or sets the result rows of the request.
    /// </summary>
    public List<StepResult> Rows { get; set; } = [];
}
