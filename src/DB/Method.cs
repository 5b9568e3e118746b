using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// A test method that steps call by name, with its parameters.
/// </summary>
public class Method : IKeyData, INameData
{
    /// <summary>
    /// The database key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The name the test method is registered under.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The parameters of the method.
    /// </summary>
    public ICollection<MethodParameter> Parameters { get; set; } = new List<MethodParameter>();

    /// <summary>
    /// Initializes a new method.
    /// </summary>
    public Method()
    {
    }

    /// <summary>
    /// Initializes a detached copy of a method: its name, without its key or parameters.
    /// </summary>
    /// <param name="source">The method to copy.</param>
    public Method(Method source)
    {
        ArgumentNullException.ThrowIfNull(source);
        Name = source.Name;
    }
}
