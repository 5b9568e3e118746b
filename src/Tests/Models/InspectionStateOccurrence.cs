namespace GALMEZA.TestExecutive.Tests.Models;

/// <summary>
/// One state request seen by inspection, with the virtual nest whose runner made it, or null for
/// a shared runner.
/// </summary>
/// <param name="Result">The state request evidence.</param>
/// <param name="VirtualNestIndex">The requesting unit's virtual nest, if any.</param>
internal sealed record InspectionStateOccurrence(InspectionStateEvidence Result, int? VirtualNestIndex);
