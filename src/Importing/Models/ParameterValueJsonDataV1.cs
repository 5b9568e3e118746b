using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models
{
    /// <summary>
    /// A ParameterValue json data class representing a parameter value with json context
    /// </summary>
    public class ParameterValueJsonDataV1 : IImportablePValue
    {
        /// <summary>
        /// Gets or sets the name of the method parameter
        /// </summary>
        /// <value>
        /// The name of the method parameter.
        /// </value>
        [JsonProperty("Parameter")]
        public string MethodParamName { get; set; }

        /// <summary>
        /// Gets or sets the raw value of the parameter
        /// </summary>
        /// <value>
        /// The raw value.
        /// </value>
        [JsonProperty("Value")]
        public string RawValue { get; set; }

        /// <summary>
        /// Gets or sets the name of the data table the parameter's raw value comes from
        /// </summary>
        /// <value>
        /// The name of the table.
        /// </value>
        [JsonProperty("Table")]
        public string DataTableName { get; set; }

        /// <summary>
        /// Gets or sets the unique key used in the parameter's raw value
        /// </summary>
        /// <value>
        /// The table key.
        /// </value>
        [JsonProperty("Key")]
        public string DataTableKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ParameterValueJsonDataV1" /> is user visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if user visible; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("IsUserVisible")]
        public bool ExplicitIsUserVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IImportablePValue" /> is user visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if user visible; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        bool? IImportablePValue.ExplicitIsUserVisible { get => ExplicitIsUserVisible; set => ExplicitIsUserVisible = value.GetValueOrDefault(); }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterValueJsonDataV1"/> class.
        /// </summary>
        public ParameterValueJsonDataV1() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterValueJsonDataV1"/> class.
        /// </summary>
        /// <param name="paramValue">The parameter value.</param>
        public ParameterValueJsonDataV1(ParameterValue paramValue)
        {
            // The raw value is copied as stored, even when it only holds a table key, so the
            // "Table" and "Key" entries are what tie it back to its data table on import.
            RawValue = paramValue.Value;
            // Through the interface a null visibility turns into false, so the file always holds
            // an explicit true or false.
            ExplicitIsUserVisible = paramValue.IsUserVisible;
            // The parameter is written by name rather than by id, so the method parameter must be
            // loaded and must not be null, or this line throws.
            MethodParamName = paramValue.MethodParameter.Name;

            // Values not bound to a data table leave "Table" and "Key" null, and importers treat
            // that as a plain literal value.
            if(paramValue.Data != null)
            {
                // When data is present, its table must also be loaded, since its name is read
                // without a null check.
                DataTableName = paramValue.Data.DataTable.Name;
                DataTableKey = paramValue.Data.Value;
            }
        }
    }
}
