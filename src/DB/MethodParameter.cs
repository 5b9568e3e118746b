using GALMEZA.CommonModels;

namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// A parameter of a test method.
/// </summary>
public class MethodParameter
{
    /// <summary>
    /// The database key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The key of the method.
    /// </summary>
    public int MethodId { get; set; }

    /// <summary>
    /// The method the parameter belongs to.
    /// </summary>
    public Method Method { get; set; }

    /// <summary>
    /// The parameter name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The type of the parameter's values.
    /// </summary>
    public DataType DataType { get; set; }

    /// <summary>
    /// Whether a step may leave the parameter without a value.
    /// </summary>
    public bool IsOptional { get; set; }

    /// <summary>
    /// The position of the parameter in the method.
    /// </summary>
    public int Position { get; set; }

    /// <summary>
    /// The value used when none is given.
    /// </summary>
    public string DefaultValue { get; set; }

    /// <summary>
    /// The lowest value allowed.
    /// </summary>
    public string MinValue { get; set; }

    /// <summary>
    /// The highest value allowed.
    /// </summary>
    public string MaxValue { get; set; }

    /// <summary>
    /// The unit the values are measured in.
    /// </summary>
    public string UnitOfMeasure { get; set; }

    /// <summary>
    /// The source of the values a parameter of an enumerated kind may take.
    /// </summary>
    public string EnumSource { get; set; }

    /// <summary>
    /// The parity of the parameter's data.
    /// </summary>
    public string Parity { get; set; }
}
