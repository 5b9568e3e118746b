using System;
using GALMEZA.CommonModels.Importing;
using GALMEZA.TestExecutive.DB.Services;
using GALMEZA.TestExecutive.Exporting;
using GALMEZA.TestExecutive.Importing;
using GALMEZA.TestExecutive.Importing.Models;

namespace GALMEZA.TestExecutive
{
    /// <summary>
    /// The start of the test executive: runs one command given on the command line.
    /// </summary>
    public static class Program
    {
        private const string Usage = "Usage: GALMEZA.TestExecutive <command> [arguments]";
        private const string ImportUsage = "Usage: GALMEZA.TestExecutive import <file>...";
        private const string ExportUsage = "Usage: GALMEZA.TestExecutive export script|state|method|datatable <name> <file.json>";

        /// <summary>
        /// Runs the command named by the first argument and returns the exit code.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "import") return Import(args[1..]);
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
