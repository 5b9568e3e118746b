using GALMEZA.CommonModels.Interfaces.Tests;
using GALMEZA.CommonModels.Models;
using GALMEZA.Settings.Manager;
using GALMEZA.TestExecutive.Core.Helpers;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Interfaces.Tests;
using GALMEZA.TestExecutive.Properties;
using Serilog;

namespace GALMEZA.TestExecutive.TestNotifications;

/// <summary>
/// Test notification handler specific for HTTP station configuration.
/// </summary>
public class WebExplorerTestNotification : ITestNotification
{
    /// <summary>
    /// Supplies the nest count and the scanned serial codes that are checked before each start.
    /// </summary>
    private readonly ITestManagerService _testManagerService;

    /// <summary>
    /// Can be injected so tests can replace the web server query; otherwise WebXplorerQueryHelper
    /// is used.
    /// </summary>
    private readonly IWebXplorerQueryHelper _queryHelper;

    /// <summary>
    /// Initializes a new test notification. 
    /// </summary>
    /// <param name="testManagerService">The test manager.</param>
    /// <param name="queryHelper">Optional quey helper to slide socket calls.</param>
    /// <exception cref="ArgumentNullException">Test manager DI service is null.</exception>
    public WebExplorerTestNotification(ITestManagerService testManagerService, IWebXplorerQueryHelper? queryHelper = null)
    {
        if( testManagerService == null)
            throw new ArgumentNullException(nameof(testManagerService));
        _testManagerService = testManagerService;

        _queryHelper = queryHelper ?? new WebXplorerQueryHelper();
    }

    /// <summary>
    /// If requested queries the serial number for it last result.
    /// </summary>
    /// <param name="cancelEvent">A custom cancelation event arguments.</param>
    public async Task OnAllNestsStarting(TestCancelEventArgs cancelEvent)
    {
        // When barcode reading is disabled there are no serial codes to check, so starting is
        // never blocked here.
        if (!SettingsManager.Instance.BarcodeSettings.Enabled)
        {
            Log.Information("Barcode reading is disabled. Web server query omitted.");
            return;
        }

        // Nests are checked one after another, and checking stops at the first cancel so that only
        // one reason is recorded.
        var nestIndex = 0;
        while (nestIndex < _testManagerService.NestCount)
        {
            await ValidateUUTPreviousResultAsync(_testManagerService.GetSerialCode(nestIndex), cancelEvent);
            if (cancelEvent.Cancel)
                break;

            nestIndex++;
        }
    }

    /// <summary>
    /// Queries a serial number for it last UUT result.
    /// </summary>
    /// <param name="nest">The nest number.</param>
    /// <param name="cancelEvent">A custom cancelation event arguments. Target property of this event can be used to cancel the start procedure.</param>
    public async Task OnNestStarting(int nest, TestCancelEventArgs cancelEvent)
    {
        if (!SettingsManager.Instance.BarcodeSettings.Enabled)
        {
            Log.Information("Barcode reading is disabled. Web server query omitted.");
            return;
        }

        await ValidateUUTPreviousResultAsync(_testManagerService.GetSerialCode(nest), cancelEvent);
    }

    /// <summary>
    /// Validates UUT previous result by quering a webserver.
    /// </summary>
    /// <param name="serialCode">The scanned serial code.</param>
    /// <param name="cancelEvent">Custom test cancel event arguments.</param>
    private async Task ValidateUUTPreviousResultAsync(string serialCode, TestCancelEventArgs cancelEvent)
    {
        var httpSettings = SettingsManager.Instance.HttpQuerySettings;
        // Missing settings, or QueryBarcodes turned off, let the start continue without any check.
        if (httpSettings == null)
        {
            Log.Error("HTTP query settings missing. Omitting query evaluation.");
            return; //Allow bad serial numbers
        }
        if(httpSettings.QueryBarcodes == false)
            return; //Allow bad serial numbers

        // Once querying is enabled, a blank serial code always cancels the start.
        if (string.IsNullOrWhiteSpace(serialCode))
        {
            Log.Error("Serial code not provided.");
            cancelEvent.SetCancel(Resource.SerialNumberEmpty);
            return;
        }

        try
        {
            // A missing Ip is thrown inside the try block, so it ends as a ServerQueryFailed
            // cancel like any other query failure.
            if(string.IsNullOrEmpty(httpSettings.Ip))
                throw new InvalidOperationException("Ip not provided.");
            // Initialize is called before every query with the current Ip, so a changed setting
            // takes effect on the next start.
            _queryHelper.Initialize(httpSettings.Ip);

            var validUUTResult = await _queryHelper.QueryLastResultUUTAsync(serialCode);
            if(validUUTResult)
                return; //Allow valid serial number

            //Cancel if previous result is not valid
            Log.Information("UUT with serial code '{Code}' has an invalid result.", serialCode);
            cancelEvent.SetCancel(Resource.InvalidTestResult);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not validate UUT with serial code '{Code}' previous passing result.", serialCode);
            // Any failure of the query cancels the start; an unreachable server therefore blocks
            // testing.
            cancelEvent.SetCancel(Resource.ServerQueryFailed);
        }
    }

    /// <summary>
    /// No activity on all nests finished handler.
    /// </summary>
    /// <param name="globalResult">The global result of all nests runs.</param>
    public Task OnAllNestsFinished(bool globalResult) => Task.CompletedTask;

    /// <summary>
    /// No activity on nest finished handler.
    /// </summary>
    /// <param name="nest">The nest number.</param>
    /// <param name="result">The result of the UUT.</param>
    public Task OnNestFinished(int nest, bool result) => Task.CompletedTask;
}
