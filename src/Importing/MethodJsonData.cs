/*
 * Maps the snake_case method JSON onto the importable method interfaces. A method with an id and a
 * name holds its parameters, and each parameter carries its type, optionality, default, limits and
 * unit straight from the file.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

using Newtonsoft.Json;

using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing;
public class MethodJsonDataV0 : JsonImportableItemBase, IImportableMethod, IJsonContainerItem
{
    /// <summary>
    /// File version and path are set outside the JSON, so they are never read from or written to
    /// it.
    /// </summary>
    [JsonIgnore]
    public override int? FileVersion { get; set; }

    [JsonIgnore]
    public override string Filepath { get; set; }

    [JsonProperty("id")]
    public int FileId { get; set; }

    [JsonProperty("name")]
    public override string Name { get; set; }

    [JsonProperty("Method_Parameters")]
    public ICollection<MethodParameterJsonDataV0> Parameters { get; set; }
    public IEnumerable<IImportableMethodParameter> ParameterData => Parameters;
}

public class MethodParameterJsonDataV0 : IImportableMethodParameter
{
    [JsonProperty("id")]
    public int FileId { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("data_type")]
    public DataType DataType { get; set; }
    [JsonProperty("is_optional")]
    public bool IsOptional { get; set; }
    [JsonProperty("default_value")]
    public string DefaultValue { get; set; }
    [JsonProperty("min_value")]
    public string MinValue { get; set; }
    [JsonProperty("max_value")]
    public string MaxValue { get; set; }
    [JsonProperty("unit_of_measure")]
    public string UnitOfMeasure { get; set; }
    /// <summary>
    /// This JSON shape has no position field, so after reading a file it stays 0 unless set
    /// elsewhere.
    /// </summary>
    [JsonIgnore]
    public int Position { get; set; }
}
