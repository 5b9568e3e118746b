using System;
using System.Reflection;
using GALMEZA.CommonModels.Importing;
using GALMEZA.Hardware;
using GALMEZA.Settings.Manager;
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Services;
using GALMEZA.TestExecutive.Exporting;
using GALMEZA.TestExecutive.Importing;
using GALMEZA.TestExecutive.Importing.Models;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Reporting;
using GALMEZA.TestExecutive.ScriptChanger;
using GALMEZA.TestExecutive.TestNotifications;
using GALMEZA.TestExecutive.Tests;
using Serilog;
using Serilog.Events;

namespace GALMEZA.TestExecutive
{
    /// <summary>
    /// The start of the test executive: runs one command given on the command line.
    /// </summary>
    public static class Program
    {
        private const string Usage = "Usage: GALMEZA.TestExecutive <command> [arguments]";
        private const string ImportUsage = "Usage: GALMEZA.TestExecutive import <file>...";
        private const string RunUsage = "Usage: GALMEZA.TestExecutive run <script name> [<serial>...] [--methods <assembly.dll>]";
        private const string PanelUsage = "Usage: GALMEZA.TestExecutive panel <script name> <unit serial>... [--methods <assembly.dll>]";
        private const string MethodsOption = "--methods";
        private const string ExportUsage = "Usage: GALMEZA.TestExecutive export script|state|method|datatable <name> <file.json>";

        /// <summary>
        /// Runs the command named by the first argument and returns the exit code.
        /// </summary>
        public static int Main(string[] args)
        {
            Log.Logger = new LoggerConfiguration().WriteTo.Console(standardErrorFromLevel: LogEventLevel.Verbose).CreateLogger();
            if (args.Length > 0 && args[0] == "import") return Import(args[1..]);
            if (args.Length > 0 && args[0] == "run") return Run(args[1..]);
            if (args.Length > 0 && args[0] == "panel") return RunPanel(args[1..]);
            if (args.Length > 0 && args[0] == "export") return Export(args[1..]);

            Console.Error.WriteLine(Usage);
            return 2;
        }

        /// <summary>
        /// Imports each file, finding its kind, into the database of the settings, and prints per file
        /// its kind and each stored item with how it was stored.
        /// </summary>
        /// <returns>0 when every file was imported, 1 when one failed, 2 without files.</returns>
        private static int Import(string[] files)
        {
            if (files.Length == 0)
            {
                Console.Error.WriteLine(ImportUsage);
                return 2;
            }

            var exitCode = 0;
            foreach (var file in files)
            {
                // Each file gets its own context, so the changes a failed file left pending do not
                // reach the next one.
                using var context = new TEDatabaseService();
                try
                {
                    var (kind, result) = ImportUtilities.ImportIniOrJson(file, context);
                    Console.WriteLine($"{file}: {kind}");
                    foreach (var (itemKind, name, importResult) in GetStoredItems(kind, result))
                    {
                        Console.WriteLine($"  {itemKind} '{name}': {importResult}");
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"{file}: {ex.GetBaseException().Message}");
                    exitCode = 1;
                }
            }
            return exitCode;
        }

        private static IEnumerable<(ImportableEntityType Kind, string Name, ImportResult Result)> GetStoredItems(
            ImportableEntityType kind, object result)
        {
            switch (result)
            {
                case MethodImportResult method:
                    return [(kind, method.ResultObj.Name, method.Result)];
                case DataTableImportResult table:
                    return [(kind, table.ResultObj.Name, table.Result)];
                case ImportedScriptsData scripts:
                    return scripts.ScriptResults.Select(r => (r.Script.IsState ? ImportableEntityType.State : kind, r.Script.Name, r.Result))
                        .Concat(scripts.StateResultsDic.SelectMany(e => e.Value.Select(r => (ImportableEntityType.State, e.Key.Name, r.Result))))
                        .Concat(scripts.MethodResultsDic.SelectMany(e => e.Value.Select(r => (ImportableEntityType.Method, e.Key.Name, r.Result))))
                        .Concat(scripts.DataTableResultsDic.SelectMany(e => e.Value.Select(r => (ImportableEntityType.DataTable, e.Key.Name, r.Result))));
                default:
                    return [];
            }
        }

        /// <summary>
        /// Runs the named script on the station, one nest per serial, with the method packages of the assembly,
        /// and prints each nest's report. With no serial and barcode reading enabled in the settings, the
        /// serials of the settings' nests are read by barcode.
        /// </summary>
        /// <returns>0 when every nest passed, 1 when one failed or did not start, 2 when the run could not start.</returns>
        private static int Run(string[] args)
        {
            var settings = SettingsManager.Instance;
            if (!TryReadStartArguments(args, out var scriptName, out var serials, out var methodsPath)
                || (serials.Length == 0 && !settings.BarcodeSettings.Enabled))
            {
                Console.Error.WriteLine(RunUsage);
                return 2;
            }

            using var contextManager = new SimpleTEContextManager();
            if (!TryFindStart(contextManager.Context, scriptName, methodsPath, out var script, out var packageTypes)) return 2;

            var station = new TestManagerService(serials.Length > 0 ? serials.Length : settings.NestCount, () => new SimpleTEContextManager());
            foreach (TestManager manager in station.TestManagers)
            {
                foreach (var type in packageTypes)
                {
                    manager.RegisterTestMethods((IExplicitTestMethods)Activator.CreateInstance(type));
                }
            }
            station.LoadScript(script.Id);
            if (serials.Length == 0 && !ReadSerials(station, contextManager.Context)) return 1;
            for (var nest = 0; nest < serials.Length; nest++)
            {
                station.SetSingleNestSerialCode(nest, serials[nest]);
            }
            if (settings.HttpQuerySettings?.QueryBarcodes == true)
            {
                station.AddNotification(new WebExplorerTestNotification(station));
            }

            var passed = station.RunAllNestsAsync().GetAwaiter().GetResult();
            foreach (TestManager manager in station.TestManagers)
            {
                Console.WriteLine(manager.LastRun != null
                    ? TEReportUtilities.GenerateTestRunReport(manager.LastRun, ReportGenerationOption.AllTests)
                    : $"Nest {manager.Nest + 1} did not start: {manager.NestStatus}");
            }
            return passed ? 0 : 1;
        }

        /// <summary>
        /// Reads a serial per nest with the barcode script changer, which loads another model's script on all
        /// nests when a barcode calls for it.
        /// </summary>
        /// <returns>True if every nest got its serial.</returns>
        private static bool ReadSerials(TestManagerService station, ITEDatabaseService context)
        {
            var stateMachine = new LoggingStateMachine();
            var scriptChanger = new ScriptChangerSyncNestMultiScanner(new BarcodeService(new ConsoleBarcodeScanner(), station, context));
            scriptChanger.ConfigureTester(stateMachine, station.GetModelProvider()).GetAwaiter().GetResult();
            var scans = scriptChanger.ReadBarcode(stateMachine, station, 0).GetAwaiter().GetResult();
            if (scans.Result is not (BarcodeResult.Ok or BarcodeResult.ChangeModel) || scans.Barcodes.Count != station.NestCount)
            {
                Console.Error.WriteLine($"Barcodes refused: {scans.Result}");
                return false;
            }

            for (var nest = 0; nest < scans.Barcodes.Count; nest++)
            {
                station.SetSingleNestSerialCode(nest, scans.Barcodes[nest]);
            }
            return true;
        }

        /// <summary>
        /// Runs the named script on one nest as a panel of the unit serials, each unit with its own method
        /// packages, and prints each unit's serial and verdict.
        /// </summary>
        /// <returns>0 when every unit passed, 1 when one failed, 2 when the panel could not start.</returns>
        private static int RunPanel(string[] args)
        {
            if (!TryReadStartArguments(args, out var scriptName, out var serials, out var methodsPath) || serials.Length == 0)
            {
                Console.Error.WriteLine(PanelUsage);
                return 2;
            }

            using var contextManager = new SimpleTEContextManager();
            if (!TryFindStart(contextManager.Context, scriptName, methodsPath, out var script, out var packageTypes)) return 2;

            var manager = new TestManager(0, contextManager);
            foreach (var type in packageTypes)
            {
                manager.RegisterTestMethodsFactory(() => (IExplicitTestMethods)Activator.CreateInstance(type));
            }
            manager.LoadScript(script.Id, false, false);
            try
            {
                var plan = manager.CreateFullScriptPanelPlan();
                manager.BeginPanel(ResolvedPanelScan.CreateForNest(script.Id, manager.Nest, plan.Portion, serials), plan);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }

            var result = manager.RunPanelAsync().GetAwaiter().GetResult();
            foreach (var unit in result.VirtualNests)
            {
                Console.WriteLine($"{unit.SerialCode}: {(unit.Passed == true ? "PASSED" : "FAILED")} {unit.ErrorDetails}".TrimEnd());
            }
            if (result.ErrorDetails != null) Console.WriteLine(result.ErrorDetails);
            return result.Passed ? 0 : 1;
        }

        private static bool TryReadStartArguments(string[] args, out string scriptName, out string[] serials, out string methodsPath)
        {
            var methodsAt = Array.IndexOf(args, MethodsOption);
            methodsPath = methodsAt >= 0 && methodsAt + 1 < args.Length ? args[methodsAt + 1] : null;
            var operands = args.Where((_, index) => methodsAt < 0 || index != methodsAt && index != methodsAt + 1).ToArray();
            scriptName = operands.FirstOrDefault();
            serials = operands.Skip(1).ToArray();
            return scriptName != null && (methodsAt < 0 || methodsPath != null);
        }

        /// <summary>
        /// Finds the script by name and the method package classes of the assembly: each class implementing
        /// IExplicitTestMethods with a parameterless constructor.
        /// </summary>
        private static bool TryFindStart(ITEDatabaseService context, string scriptName, string methodsPath,
            out Script script, out Type[] packageTypes)
        {
            packageTypes = [];
            script = context.Scripts.FirstOrDefault(s => s.Name == scriptName && !s.IsState);
            if (script == null)
            {
                Console.Error.WriteLine($"Script '{scriptName}' does not exist.");
                return false;
            }

            if (methodsPath == null) return true;
            try
            {
                packageTypes = Assembly.LoadFrom(Path.GetFullPath(methodsPath)).GetTypes()
                    .Where(t => t.IsClass && !t.IsAbstract && typeof(IExplicitTestMethods).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                    .ToArray();
                return true;
            }
            catch (Exception ex) when (ex is IOException or BadImageFormatException or ReflectionTypeLoadException)
            {
                Console.Error.WriteLine($"Method packages '{methodsPath}' could not be loaded: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Writes one item of the database of the settings to a JSON V1 file.
        /// </summary>
        /// <returns>0 when the file was written, 1 with the reason printed otherwise.</returns>
        private static int Export(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine(ExportUsage);
                return 1;
            }

            var (kind, name, filepath) = (args[0], args[1], args[2]);
            try
            {
                using var context = new TEDatabaseService();
                switch (kind)
                {
                    case "method":
                        ExportUtilitesV1.ExportMethod(new ExportableItemNameData(name, filepath), context);
                        break;
                    case "datatable":
                        ExportUtilitesV1.ExportDataTable(new ExportableItemNameData(name, filepath), context);
                        break;
                    case "script":
                    case "state":
                        ExportUtilitesV1.ExportScript(new ScriptExportableItemNameData(name, filepath, kind == "state"), context);
                        break;
                    default:
                        Console.Error.WriteLine(ExportUsage);
                        return 1;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Could not export {kind} '{name}': {ex.GetBaseException().Message}");
                return 1;
            }

            Console.WriteLine($"Exported {kind} '{name}' to '{filepath}'.");
            return 0;
        }
    }
}
