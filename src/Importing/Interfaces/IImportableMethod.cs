using GALMEZA.CommonModels;

namespace GALMEZA.TestExecutive.Importing.Interfaces
{
    /// <summary>
    /// A test method definition read from an import file.
    /// </summary>
    public interface IImportableMethod : IImportableItem
    {
        /// <summary>
        /// The parameter definitions of the method.
        /// </summary>
        IEnumerable<IImportableMethodParameter> ParameterData { get; }
    }

    /// <summary>
    /// One parameter definition of an importable method.
    /// </summary>
    public interface IImportableMethodParameter
    {
        /// <summary>
        /// The parameter name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The type of the parameter's values.
        /// </summary>
        DataType DataType { get; }

        /// <summary>
        /// Whether a step may leave the parameter without a value.
        /// </summary>
        bool IsOptional { get; }

        /// <summary>
        /// The default value, as text.
        /// </summary>
        string DefaultValue { get; }

        /// <summary>
        /// The lowest value, as text.
        /// </summary>
        string MinValue { get; }

        /// <summary>
        /// The highest value, as text.
        /// </summary>
        string MaxValue { get; }

        /// <summary>
        /// The place of the parameter among the method's parameters.
        /// </summary>
        int Position { get; }
    }
}
