using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Json parser options.
    /// </summary>
    public class JsonParserOptions
    {
        /// <summary>
        /// Json settings.
        /// </summary>
        public JsonSerializerSettings Settings { get; }

        /// <summary>
        /// Defualt instance.
        /// </summary>
        public static readonly JsonParserOptions DefaultOptions = new(new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore,
        }, new List<JsonConverter> {
            new StringEnumConverter(new DefaultNamingStrategy(), true)
        });

        /// <summary>
        /// Creates a new instance of JsonParserOptions.
        /// </summary>
        /// <param name="settings">Json settings.</param>
        /// <param name="converters">Json converters</param>
        /// <exception cref="ArgumentNullException"></exception>
        public JsonParserOptions(JsonSerializerSettings settings, IEnumerable<JsonConverter> converters = null)
        {
            // A null settings object is rejected here, so Settings is never null afterwards.
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            if (converters != null && converters.Any())
            {
                // Converters are appended to the passed settings object itself, so a settings
                // instance shared by two options collects converters from both.
                foreach (var converter in converters)
                {
                    Settings.Converters.Add(converter);
                }
            }
        }
    }
}
