// Stands in for the maker's GALMEZA.Extensions.Enums EnumExtensions: Utilities/StepUtilities.cs names it in a
// using alias and calls none of its members.
namespace GALMEZA.Extensions.Enums;

/// <summary>
/// Extensions for enums.
/// </summary>
public static class EnumExtensions
{
}
