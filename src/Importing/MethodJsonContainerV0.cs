using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing
{
    public class MethodJsonContainerV0 : JsonContainerBase<MethodJsonDataV0, IImportableMethod>
    {
        /// <summary>
        /// The method body is read from the "method" key.
        /// </summary>
        [JsonProperty("method")] public override MethodJsonDataV0 ParsedItem { get; set; }

        /// <summary>
        /// The file holds no parameter positions, so each parameter takes its place in the list.
        /// </summary>
        public override IImportableMethod ToImportableItem()
        {
            ParsedItem.Parameters ??= [];
            var position = 0;
            foreach (var parameter in ParsedItem.Parameters)
            {
                parameter.Position = position++;
            }
            return ParsedItem;
        }
    }
}
