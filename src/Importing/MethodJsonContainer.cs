using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing
{
    public class MethodJsonContainer : JsonContainerBase<MethodJsonData>
    {
        /// <summary>
        /// The method body is read from the "method" key.
        /// </summary>
        [JsonProperty("method")] public override MethodJsonData ParsedItem { get; set; }
    }
}
