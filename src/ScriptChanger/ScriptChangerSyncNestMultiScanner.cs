/*
 * Reads one barcode per test manager through BarcodeService and collects the serial numbers in a
 * ScriptChangerResult, then acknowledges or rejects the scan on the state machine. ReadBarcode
 * runs the loop, rejects a raw barcode already read earlier in the same call, and pulls the serial
 * number out with a regex taken from settings. After all reads it calls CheckForChangeModel, which
 * may load a new script and rerun ConfigureTester. While it runs, nest status shows progress text
 * and is then set back to the value captured at the start.
 */
using GALMEZA.Hardware.Interfaces;
using GALMEZA.Settings.Extensions;
using GALMEZA.Settings.Manager;
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Core.Enums;
using GALMEZA.TestExecutive.Core.Services;
using GALMEZA.TestExecutive.Interfaces.Tests;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GALMEZA.CommonModels.Interfaces;
using Res = GALMEZA.TestExecutive.Properties.Resource;

namespace GALMEZA.TestExecutive.ScriptChanger
{
    public class ScriptChangerSyncNestMultiScanner : IScriptChanger
    {
        /// <summary>
        /// Key of the settings parser entry whose regex extracts the serial number from a raw
        /// barcode.
        /// </summary>
        private const string SerialNumberKeyName = "serialNumber";
        private const int BarcodeAddress = 0;
        public BarcodeService BarcodeService { get; }
        /// <summary>
        /// Set by SetBarcodeConfiguration; ReadBarcode falls back to the default options while it
        /// is null.
        /// </summary>
        public BarcodeConfigurations BarcodeParameters { get; private set; }
        public TestManagerMode Type { get; }
        public ScriptChangerSyncNestMultiScanner(BarcodeService barcodeService)
        {
            BarcodeService = barcodeService;
        }
        /// <summary>
        /// Writes 1 to the tester memory flag when barcode reading is enabled in settings and 0
        /// otherwise; modelProvider is not used.
        /// </summary>
        public virtual Task ConfigureTester(IStateMachine stateMachine, ITEModelDataProvider modelProvider)
        {           
            if (!SettingsManager.Instance.BarcodeSettings.Enabled)
                stateMachine.WriteMemory(BarcodeAddress, 0);
            else
                stateMachine.WriteMemory(BarcodeAddress, 1);          
            return Task.CompletedTask;
        }
        public virtual void SetBarcodeConfiguration(BarcodeConfigurations configuration)
        {
            BarcodeParameters = configuration;
        }
        /// <summary>
        /// Reads the barcode from the specified UUT nest.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="testManagerService">The test manager service.</param>
        /// <param name="nest">The nest.</param>
        /// <returns></returns>
        public virtual async Task<ScriptChangerResult> ReadBarcode(IStateMachine stateMachine, ITestManagerService testManagerService, int nest)
        {
            BarcodeParameters ??= BarcodeConfigurations.DefaultBarcodeOptions;
            ScriptChangerResult scans = new ScriptChangerResult();
            bool changeModel = false;
            int scriptId = -1;
            // Captured before any status change so that every exit path can restore it.
            string oldStatus = testManagerService.GetSingleNestStatus(nest);
            // Holds raw barcodes from this call only, so a repeat across separate calls is not
            // caught here.
            var previousReads = new List<string>();

            // Status text uses each manager's nest, but every read passes the nest argument.
            foreach (TestManager testManager in testManagerService.TestManagers)
            {
                testManagerService.SetAllNestStatus(string.Format(Res.ReadingAtNest, testManager.Nest + 1));
                var result = await BarcodeService.ReadBarcodeAsync(nest, BarcodeParameters);
                // Overwritten on each pass, so after the loop it holds the outcome of the last
                // read.
                scans.Result = result.BarcodeResult;
                switch (result.BarcodeResult)
                {
                    // Ok leaves changeModel and scriptId as they were.
                    case BarcodeResult.Ok:
                        {
                            break;
                        }
                    // Any of these ends the whole scan: "invalid" shows for 1.5 s, status is
                    // restored, the tester gets a nack, and an empty result is returned, dropping
                    // barcodes already read.
                    case BarcodeResult.Duplicate:
                    case BarcodeResult.Error:
                    case BarcodeResult.NotFoundInScriptList:
                    case BarcodeResult.NotRead:
                    case BarcodeResult.Timeout:
                    case BarcodeResult.OperationCancelled:
                    case BarcodeResult.RegexError:
                    case BarcodeResult.Invalid:
                    case BarcodeResult.MinSize:
                        {
                            Log.Error("Barcode read error: {Error}", result.BarcodeResult);
                            testManagerService.SetAllNestStatus(Res.BarcodeInvalid);
                            await Task.Delay(1500);
                            testManagerService.SetAllNestStatus(oldStatus);
                            stateMachine.BarcodeNack();
                            return ScriptChangerResult.CreateMultiNestScan(new List<string>(), result.BarcodeResult);
                        }
                    default:
                        {
                            // Once set, changeModel stays true, and scriptId keeps the last such
                            // read's id; reads of script 3, Ok, then script 5 load 5.
                            changeModel = true;
                            scriptId = result.Script.Id;
                            break;
                        }
                }
                // Compares raw barcodes. A repeat returns the barcodes gathered so far with result
                // Duplicate, without the 1.5 s error display.
                if (previousReads.Any(x => x.Equals(result.RawBarcode)))
                {
                    testManagerService.SetAllNestStatus(oldStatus);
                    stateMachine.BarcodeNack();
                    Log.Error("Duplicated barcode detected.");
                    scans.Result = BarcodeResult.Duplicate;
                    return scans;
                }
                else
                {
                    previousReads.Add(result.RawBarcode);
                }

                string pattern = SettingsManager.Instance.BarcodeSettings.ParsersDic.GetRegexPattern(SerialNumberKeyName);
                // Match.Value is an empty string when nothing matches, so an empty entry is added
                // rather than an error raised.
                var serialNumber = Regex.Match(result.RawBarcode, pattern).Value;

                scans.Barcodes.Add(serialNumber);
                await Task.Delay(1000);
            }
            // Any model change runs once, after every nest is read and before the ack.
            await CheckForChangeModel(stateMachine, testManagerService, nest, changeModel, scriptId, oldStatus);
            stateMachine.BarcodeAck();
            return scans;
        }

        /// <summary>
        /// Checks the barcode to determine if the model should be changed based on it.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="testManagerService">The test manager service.</param>
        /// <param name="nest">The nest.</param>
        /// <param name="changeModel">if set to <c>true</c>, the barcode indicates the model should be changed.</param>
        /// <param name="scriptId">The new script identifier to change.</param>
        /// <param name="oldStatus">The old status.</param>
        /// <returns></returns>
        private async Task CheckForChangeModel(IStateMachine stateMachine, ITestManagerService testManagerService, int nest, bool changeModel, int scriptId, string oldStatus)
        {
            // Without a model change, only the saved status is put back.
            if (changeModel == false)
            {
                testManagerService.SetAllNestStatus(oldStatus);
                return;
            }
            testManagerService.SetAllNestStatus(Res.BarcodeChangingModel);
            // The tester is configured again after the script loads, and the saved status is
            // restored only after both steps finish.
            await testManagerService.LoadScriptAsync(scriptId, false);
            await ConfigureTester(stateMachine, testManagerService.GetModelProvider());
            testManagerService.SetAllNestStatus(oldStatus);
        }

    }
}
