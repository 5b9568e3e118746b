/*
 * Wraps a method and its parameters in a versioned JSON envelope for export and import. Built from
 * a database Method, the data object copies the name and each parameter, then renumbers positions
 * so they run from zero without gaps. On import, the parsed method itself is handed out as the
 * importable item.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Importing;

public class MethodJsonContainerV1 : JsonContainerBase<MethodJsonDataV1, IImportableMethod>
{
    [JsonProperty("Method")]
    public override MethodJsonDataV1 ParsedItem { get; set; }

    /// <summary>
    /// Defaults to 1 so exported files carry this layout's version; reading a file overwrites it
    /// with the file's value.
    /// </summary>
    [JsonProperty("Version")]
    public override int Version { get; set; } = 1;
    public MethodJsonContainerV1()
    {

    }
    public MethodJsonContainerV1(Method method)
    {
        ParsedItem = new MethodJsonDataV1(method);
    }

    /// <summary>
    /// Returns the parsed object itself, not a copy, so later edits by the caller show in the
    /// container.
    /// </summary>
    public override IImportableMethod ToImportableItem()
    {
        return ParsedItem;
    }
}

public class MethodJsonDataV1 : JsonImportableItemBase, IImportableMethod, IJsonContainerItem
{
    [JsonIgnore]
    public override string Filepath { get; set; }
    [JsonIgnore]
    public override int? FileVersion { get; set; }

    [JsonProperty("Name")]
    public override string Name { get; set; }

    [JsonProperty("Parameters")]
    public List<MethodParameterJsonDataV1> Parameters { get; set; }
    [JsonIgnore]
    IEnumerable<IImportableMethodParameter> IImportableMethod.ParameterData => Parameters;

    public MethodJsonDataV1()
    {

    }
    public MethodJsonDataV1(Method method)
    {
        Name = method.Name;
        Parameters = new List<MethodParameterJsonDataV1>();
        foreach(var param in method.Parameters)
        {
            Parameters.Add(new MethodParameterJsonDataV1(param));
        }
        // ToList runs the lazy renumbering once, and each parameter is changed in place as it is
        // yielded.
        Parameters = NormalizePositions(Parameters).ToList();
    }

    /// <summary>
    /// Sorts by the current Position and reassigns 0, 1, 2 and so on. For example, source positions
    /// 3, 1 and 7 come out in the order 1, 3, 7 and are renumbered 0, 1, 2. OrderBy is stable, so
    /// equal positions keep their list order.
    /// </summary>
    private static IEnumerable<MethodParameterJsonDataV1> NormalizePositions(IEnumerable<MethodParameterJsonDataV1> methodParameters)
    {
        int position = 0;
        foreach(var item in methodParameters.OrderBy(c => c.Position))
        {
            item.Position = position++;
            yield return item;
        }
    }

}

public class MethodParameterJsonDataV1 : IImportableMethodParameter
{
    [JsonProperty("Name")]
    public string Name { get; set; }
    [JsonProperty("DataType")]
    public DataType DataType { get; set; }
    [JsonProperty("IsOptional")]
    public bool IsOptional { get; set; }
    [JsonProperty("DefaultValue")]
    public string DefaultValue { get; set; }
    [JsonProperty("MinValue")]
    public string MinValue { get; set; }
    [JsonProperty("MaxValue")]
    public string MaxValue { get; set; }
    [JsonProperty("Position")]
    public int Position { get; set; }

    public MethodParameterJsonDataV1()
    {

    }

    public MethodParameterJsonDataV1(MethodParameter parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);

        Name = parameter.Name;
        DataType = parameter.DataType;
        Position = parameter.Position;
        IsOptional = parameter.IsOptional;
        DefaultValue = parameter.DefaultValue;
        MinValue = parameter.MinValue;
        MaxValue = parameter.MaxValue;
    }
}
