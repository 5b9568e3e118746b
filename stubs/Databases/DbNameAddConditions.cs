// Stands in for the maker's GALMEZA.Databases.Models DbNameAddConditions: how a name is made unique when an item
// is stored under a name already taken.
namespace GALMEZA.Databases.Models;

/// <summary>
/// How a new name is made when an item is stored under a name already taken (e.g. "Pump" gives "Pump_2").
/// </summary>
public class DbNameAddConditions
{
    /// <summary>The text between the name and its number.</summary>
    private const string Separator = "_";

    /// <summary>The first number tried.</summary>
    private const int FirstIndex = 2;

    /// <summary>The conditions used when none is given.</summary>
    public static DbNameAddConditions Default => new();

    /// <summary>
    /// Gets the first name made from a base name that is not taken.
    /// </summary>
    /// <param name="name">The base name.</param>
    /// <param name="isTaken">Tells whether a name is taken.</param>
    /// <returns>The base name if free, else the first free numbered name.</returns>
    public string GetValidName(string name, Func<string, bool> isTaken)
    {
        ArgumentNullException.ThrowIfNull(isTaken);
        if (!isTaken(name)) return name;

        var index = FirstIndex;
        while (isTaken($"{name}{Separator}{index}")) index++;
        return $"{name}{Separator}{index}";
    }
}
