/*
 * Runs whole stations of TestManager nests against a shared SQLite file that holds a Measure
 * method and two scripts, Alpha and Beta. Station builds the manager service, registers the
 * UnitMethods implementations on every nest and loads Alpha. The tests then run all nests, query a
 * local HTTP listener through the web notification, or feed typed barcodes through the script
 * changer. Recorder implements both the notification and state-machine interfaces, so each test
 * reads one ordered list of calls.
 */
using System.Net;
using GALMEZA.CommonModels.Interfaces.Tests;
using GALMEZA.CommonModels.Models;
using GALMEZA.Hardware;
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Settings.Manager;
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.DB.Services;
using GALMEZA.TestExecutive.Importing;
using GALMEZA.TestExecutive.Properties;
using GALMEZA.TestExecutive.ScriptChanger;
using GALMEZA.TestExecutive.TestNotifications;
using GALMEZA.TestExecutive.Tests;
using GALMEZA.TestExecutive.UnitTests.Importing;
using GALMEZA.TestExecutive.UnitTests.Tests;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Station;

/// <summary>
/// These tests change the process-wide SettingsManager.Instance, and xUnit does not run tests of
/// one collection in parallel.
/// </summary>
[Collection("UnitMethods")]
public class StationTests : ImportTestFiles
{
    private readonly TEDatabaseService _db;
    private readonly SettingsManager _settings = SettingsManager.Instance;

    public StationTests()
    {
        _db = OpenDb();
        ImportUtilities.ImportIniOrJson(Write("m.ini", "[Method]\nName=Measure\n[Channel]\nDataType=Int\n"), _db);
        ImportUtilities.ImportIniOrJson(Write("a.ini", "[Script]\nName=Alpha\n[Main]\n[Main/Low]\nMethod=Measure\nParam.Channel=1\n"), _db);
        ImportUtilities.ImportIniOrJson(Write("b.ini", "[Script]\nName=Beta\n[Main]\n[Main/High]\nMethod=Measure\nParam.Channel=7\n"), _db);
        // The first pattern takes the leading capitals and digits as the serial, and the second
        // takes the word after the last dash as the model. So SN1-Alpha gives serial SN1 and model
        // Alpha.
        _settings.BarcodeSettings = new BarcodeSettings { Enabled = true, ParsersDic = { ["serialNumber"] = "^[A-Z0-9]+", ["model"] = "(?<=-)\\w+$" } };
    }

    private TestManagerService Station(int nests, params string[] serials)
    {
        // Each context opens a new connection to the same database file that the constructor
        // filled.
        var station = new TestManagerService(nests, () => new SimpleTEContextManager(OpenDb()));
        foreach (TestManager manager in station.TestManagers)
            manager.RegisterTestMethods(new UnitMethods());
        Assert.True(station.LoadScript(_db.Scripts.Single(s => s.Name == "Alpha").Id));
        // Only the first serials.Length nests get a serial code here. Scan passes none and relies
        // on the scanned barcodes.
        for (var nest = 0; nest < serials.Length; nest++)
            station.SetSingleNestSerialCode(nest, serials[nest]);
        return station;
    }

    /// <summary>
    /// Logs finished results, memory writes and barcode acknowledgements in call order. The
    /// starting callbacks complete at once and log nothing.
    /// </summary>
    private sealed class Recorder : ITestNotification, IStateMachine
    {
        public readonly List<string> Calls = [];
        public Task OnAllNestsStarting(TestCancelEventArgs cancelEvent) => Task.CompletedTask;
        public Task OnNestStarting(int nest, TestCancelEventArgs cancelEvent) => Task.CompletedTask;
        public Task OnAllNestsFinished(bool globalResult) { Calls.Add($"all {globalResult}"); return Task.CompletedTask; }
        public Task OnNestFinished(int nest, bool result) { Calls.Add($"{nest} {result}"); return Task.CompletedTask; }
        public void WriteMemory(int address, int value) => Calls.Add($"mem {address}={value}");
        public void BarcodeAck() => Calls.Add("ACK");
        public void BarcodeNack() => Calls.Add("NACK");
    }

    [Fact]
    public async Task TwoNestsRunSynchronizedAndTheNotificationsHearEachResult()
    {
        var station = Station(2, "SN1", "BAD");
        var recorder = new Recorder();
        station.AddNotification(recorder);

        // The run returns false because nest 1 fails, and each nest is heard before the overall
        // result.
        Assert.False(await station.RunAllNestsAsync());

        Assert.Equal([true, false], station.TestManagers.Select(m => m.LastRun.Passed));
        Assert.Equal(["SN1", "BAD"], station.TestManagers.Select(m => m.LastRun.SerialCode));
        Assert.Equal(["0 True", "1 False", "all False"], recorder.Calls);
    }

    [Fact]
    public async Task TheWebXplorerCheckStartsOnlyUnitsThatLastPassed()
    {
        using var server = new HttpListener();
        // A port from 20000 to 39999 is chosen for the listener.
        var port = Random.Shared.Next(20000, 40000);
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // Answers each request with PASSED when the serial query value is SN1, and with FAILED
        // otherwise.
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                var answer = context.Request.QueryString["serial"] == "SN1" ? "PASSED" : "FAILED";
                await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(answer));
                context.Response.Close();
            }
        });

        // The settings are set before the station is built. The status text of nest 0 is returned
        // when the run fails.
        async Task<string> Start(string serial, string ip)
        {
            _settings.HttpQuerySettings = new HttpQuerySettings { Ip = ip, QueryBarcodes = true };
            var station = Station(1, serial);
            station.AddNotification(new WebExplorerTestNotification(station));
            var passed = await station.RunAllNestsAsync();
            return passed ? "passed" : station.GetSingleNestStatus(0);
        }

        try
        {
            Assert.Equal("passed", await Start("SN1", $"127.0.0.1:{port}"));
            // The test expects FAILED to give InvalidTestResult, a blank serial to give
            // SerialNumberEmpty, and a stopped listener to give ServerQueryFailed.
            Assert.Equal(Resource.InvalidTestResult, await Start("SN2", $"127.0.0.1:{port}"));
            Assert.Equal(Resource.SerialNumberEmpty, await Start(" ", $"127.0.0.1:{port}"));
            server.Stop();
            Assert.Equal(Resource.ServerQueryFailed, await Start("SN1", $"127.0.0.1:{port}"));
        }
        finally
        {
            // The singleton keeps HttpQuerySettings, so they are cleared for the other tests.
            _settings.HttpQuerySettings = null;
        }
    }

    /// <summary>
    /// Two nests start without serials. The typed text feeds the scanner, and the Recorder receives
    /// the PLC calls.
    /// </summary>
    private async Task<(ScriptChangerResult Scans, TestManagerService Station, Recorder Plc)> Scan(string typed)
    {
        var station = Station(2);
        var plc = new Recorder();
        var scanner = new ConsoleBarcodeScanner(new StringReader(typed));
        var changer = new ScriptChangerSyncNestMultiScanner(new BarcodeService(scanner, station, _db));
        return (await changer.ReadBarcode(plc, station, 0), station, plc);
    }

    [Fact]
    public async Task ScannedSerialsOfTheLoadedModelGoToEachNest()
    {
        var (scans, station, plc) = await Scan("SN1-Alpha\nSN2-Alpha\n");

        Assert.Equal(BarcodeResult.Ok, scans.Result);
        Assert.Equal(["SN1", "SN2"], scans.Barcodes);
        Assert.Equal(["ACK"], plc.Calls);
        Assert.All(station.TestManagers, m => Assert.Equal("Alpha", m.ScriptToRun.Name));
    }

    [Fact]
    public async Task ADuplicateOrUnknownModelIsRefusedWithANack()
    {
        // A repeated serial, a model with no script, and empty input each end with a single NACK.
        var duplicate = await Scan("SN1-Alpha\nSN1-Alpha\n");
        var unknown = await Scan("SN1-Gamma\n");
        var unread = await Scan("");

        Assert.Equal([BarcodeResult.Duplicate, BarcodeResult.NotFoundInScriptList, BarcodeResult.NotRead],
            [duplicate.Scans.Result, unknown.Scans.Result, unread.Scans.Result]);
        Assert.All([duplicate.Plc, unknown.Plc, unread.Plc], plc => Assert.Equal(["NACK"], plc.Calls));
        Assert.Empty(unknown.Scans.Barcodes);
    }

    [Fact]
    public async Task ABarcodeOfAnotherModelLoadsItsScriptOnAllNests()
    {
        var (scans, station, plc) = await Scan("SN1-Beta\nSN2-Beta\n");

        // A model other than the loaded Alpha writes 1 to memory 0 before the ACK and loads Beta
        // on every nest.
        Assert.Equal(BarcodeResult.ChangeModel, scans.Result);
        Assert.Equal(["mem 0=1", "ACK"], plc.Calls);
        Assert.All(station.TestManagers, m => Assert.Equal("Beta", m.ScriptToRun.Name));
    }
}
