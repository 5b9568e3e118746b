namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// The value a step gives one parameter of its method: a text, or a row of a data table.
/// </summary>
public class ParameterValue
{
    /// <summary>
    /// The database key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The key of the step.
    /// </summary>
    public int StepId { get; set; }

    /// <summary>
    /// The step the value belongs to.
    /// </summary>
    public Step Step { get; set; }

    /// <summary>
    /// The key of the method parameter.
    /// </summary>
    public int MethodParameterId { get; set; }

    /// <summary>
    /// The method parameter the value is given for.
    /// </summary>
    public MethodParameter MethodParameter { get; set; }

    /// <summary>
    /// The value text.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Whether the user sees the value.
    /// </summary>
    public bool IsUserVisible { get; set; }

    /// <summary>
    /// The key of the data-table row (key cell) the value is taken from, if any.
    /// </summary>
    public int? DataId { get; set; }

    /// <summary>
    /// The data-table row (key cell) the value is taken from, if any.
    /// </summary>
    public Data Data { get; set; }

    /// <summary>
    /// Initializes a new parameter value.
    /// </summary>
    public ParameterValue()
    {
    }

    /// <summary>
    /// Initializes a copy of a parameter value, with the same step, method parameter and data-table row.
    /// </summary>
    /// <param name="source">The value to copy.</param>
    /// <param name="copyId">Whether the database key is copied too.</param>
    public ParameterValue(ParameterValue source, bool copyId)
    {
        ArgumentNullException.ThrowIfNull(source);
        if (copyId) Id = source.Id;
        StepId = source.StepId;
        Step = source.Step;
        MethodParameterId = source.MethodParameterId;
        MethodParameter = source.MethodParameter;
        Value = source.Value;
        IsUserVisible = source.IsUserVisible;
        DataId = source.DataId;
        Data = source.Data;
    }
}
