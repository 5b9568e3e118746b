// Stands in for the maker's DataType extensions (GALMEZA.CommonModels, GALMEZA.CommonModels.Extensions and
// GALMEZA.CommonModels.Test_Executive): the .NET type of a data type and its default texts.
namespace GALMEZA.CommonModels
{
    /// <summary>
    /// Maps a <see cref="DataType"/> to the .NET type its values are parsed into.
    /// </summary>
    public static class DataTypeExtensions
    {
        /// <summary>
        /// Gets the .NET type the values of a data type are parsed into.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <returns>The .NET type; text types give <see cref="string"/>.</returns>
        public static Type GetDataTypeType(this DataType dataType)
        {
            return dataType switch
            {
                DataType.Int => typeof(int),
                DataType.Double => typeof(double),
                DataType.Bool => typeof(bool),
                _ => typeof(string)
            };
        }
    }
}

namespace GALMEZA.CommonModels.Extensions
{
    /// <summary>
    /// Gives the default text of a <see cref="DataType"/>.
    /// </summary>
    public static class DataTypeValueExtensions
    {
        /// <summary>
        /// Gets the default value of a data type, as text.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <returns>The default value text.</returns>
        public static string ToStringValue(this DataType dataType)
        {
            return dataType switch
            {
                DataType.Int => "0",
                DataType.Double => "0",
                DataType.Bool => bool.FalseString,
                DataType.Hex => "00",
                _ => string.Empty
            };
        }
    }
}

namespace GALMEZA.CommonModels.Test_Executive
{
    /// <summary>
    /// Gives the value an imported item takes when its text is not valid for its <see cref="DataType"/>.
    /// </summary>
    public static class TEDataTypeExtensions
    {
        /// <summary>
        /// Gets the default value of a data type for imported items, as text.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <returns>The importing default value text; a message defaults to one zero byte.</returns>
        public static string GetImportingDefaultValue(this DataType dataType)
        {
            return dataType == DataType.Message ? "00" : GALMEZA.CommonModels.Extensions.DataTypeValueExtensions.ToStringValue(dataType);
        }
    }
}
