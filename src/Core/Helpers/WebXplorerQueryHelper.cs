using GALMEZA.TestExecutive.Core.Interfaces;
using Serilog;

namespace GALMEZA.TestExecutive.Core.Helpers
{
    /// <summary>
    /// Queries the WebXplorer server through a plain HTTP GET of <c>/lastresult?serial=...</c>.
    /// </summary>
    public class WebXplorerQueryHelper : IWebXplorerQueryHelper
    {
        // The result text the server gives for a unit that passed.
        private const string PassedResult = "PASSED";

        private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(10) };

        private Uri _serverAddress;

        /// <inheritdoc/>
        public void Initialize(string ip)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(ip);
            _serverAddress = new Uri($"http://{ip}/");
        }

        /// <inheritdoc/>
        public async Task<bool> QueryLastResultUUTAsync(string serialCode)
        {
            if (_serverAddress == null)
                throw new InvalidOperationException("The query helper was not initialized.");

            var uri = new Uri(_serverAddress, $"lastresult?serial={Uri.EscapeDataString(serialCode)}");
            using var response = await Client.GetAsync(uri);
            // The server does not know a unit that was never tested, which is no passing result.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                return false;

            response.EnsureSuccessStatusCode();
            var lastResult = (await response.Content.ReadAsStringAsync()).Trim();
            Log.Information("Last result of UUT '{Code}': {Result}.", serialCode, lastResult);
            return string.Equals(lastResult, PassedResult, StringComparison.OrdinalIgnoreCase);
        }
    }
}
