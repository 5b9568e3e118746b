using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using System;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Exporting
{
    /// <summary>
    /// Entry points that build a V1 JSON exporter for one call and run it at once.
    /// </summary>
    public static class ExportUtilitesV1
    {

        #region Public Methods

        #region Method

        /// <summary>
        /// Exports an already loaded Method to the given file; sub-entities are not loaded here.
        /// </summary>
        public static void ExportMethod(
            DB.Method method,
            string filepath,
            ExportingOptions options = null)
        {
            // The path is checked before the method, so a call with both invalid reports the path.
            if (string.IsNullOrWhiteSpace(filepath))
                throw new ArgumentException($"'{nameof(filepath)}' cannot be null or whitespace.", nameof(filepath));

            if (method == null)
                throw new ArgumentNullException(nameof(method));


            // Create exporter configured to export Method entity JSON container to JSON file
            var exporter = new JsonMethodExporterV1(
                new ExportableItemData<DB.Method>(method, filepath), options);

            // Export the method
            exporter.DoExport();
        }

        /// <summary>
        /// Exports methods looked up by name; when context is null the exporter base decides which
        /// database service is used.
        /// </summary>
        public static void ExportMethods(
            IEnumerable<ExportableItemNameData> itemNameData,
            ITEDatabaseService context = null,
            ExportingOptions options = null)
        {
            // Create exporter configured to export Method entity JSON container to JSON file
            var exporter = new JsonMethodExporterV1(
                itemNameData, context, options);

            // Export the method
            exporter.DoExport();
        }

        /// <summary>
        /// Single-name form of the batch export; lookup and loading happen in the exporter.
        /// </summary>
        public static void ExportMethod(
            ExportableItemNameData itemNameData,
            ITEDatabaseService context = null,
            ExportingOptions options = null)
        {
            // Create exporter configured to export Method entity JSON container to JSON file
            var exporter = new JsonMethodExporterV1(
                itemNameData, context, options);

            // Export the method
            exporter.DoExport();
        }
        #endregion


        #region DataTable
        /// <summary>
        /// Exports an already loaded DataTable to the given file without loading its sub-entities.
        /// </summary>
        public static void ExportDataTable(
            DB.DataTable table,
            string filepath,
            ExportingOptions options = null)
        {
            // The path is checked first, so a call with both arguments invalid reports the path.
            if (string.IsNullOrWhiteSpace(filepath))
                throw new ArgumentException($"'{nameof(filepath)}' cannot be null or whitespace.", nameof(filepath));

            if (table == null)
                throw new ArgumentNullException(nameof(table));


            // Create exporter configured to export DataTable entity JSON container to JSON file
            var exporter = new JsonDataTableExporterV1(
                new ExportableItemData<DB.DataTable>(table, filepath), options);

            // Export the DataTable
            exporter.DoExport();
        }

        /// <summary>
        /// Exports data tables looked up by name; a null context is passed through unchanged.
        /// </summary>
        public static void ExportDataTables(
            IEnumerable<ExportableItemNameData> itemNameData,
            ITEDatabaseService context = null,
            ExportingOptions options = null)
        {
            // Create exporter configured to export DataTable entity JSON container to JSON file
            var exporter = new JsonDataTableExporterV1(
                itemNameData, context, options);

            // Export the DataTable
            exporter.DoExport();
        }

        /// <summary>
        /// Single-name form of the data table batch export.
        /// </summary>
        public static void ExportDataTable(
            ExportableItemNameData itemNameData,
            ITEDatabaseService context = null,
            ExportingOptions options = null)
        {
            // Create exporter configured to export DataTable entity JSON container to JSON file
            var exporter = new JsonDataTableExporterV1(
                itemNameData, context, options);

            // Export the DataTable
            exporter.DoExport();
        }
        #endregion

        #region Script
        /// <summary>
        /// Exports script data that already holds both the script and its model parameter table.
        /// </summary>
        public static void ExportScript(
            ScriptExportableDataV1 scriptData,
            string filepath,
            ExportingOptions options = null)
        {
            // The path is checked before the script data, so that failure is reported first.
            if (string.IsNullOrWhiteSpace(filepath))
                throw new ArgumentException($"'{nameof(filepath)}' cannot be null or whitespace.", nameof(filepath));

            if (scriptData == null)
                throw new ArgumentNullException(nameof(scriptData));


            // Create exporter configured to export Script entity JSON container to JSON file
            var exporter = new JsonScriptExporterV1(
                new ExportableItemData<ScriptExportableDataV1>(scriptData, filepath), options);

            // Export the script
            exporter.DoExport();
        }


        /// <summary>
        /// Each name entry carries its own IsState flag, so one batch can mix state and non-state
        /// scripts.
        /// </summary>
        public static void ExportScripts(
            IEnumerable<ScriptExportableItemNameData> itemNameData,
            ITEDatabaseService context = null,
            ExportingOptions options = null)
        {
            // Create exporter configured to export Script entity JSON container to JSON file
            var exporter = new JsonScriptExporterV1(
                itemNameData, context, options);

            // Export the script
            exporter.DoExport();

        }

        /// <summary>
        /// Single-name script export; the entry's IsState decides which script matches the name.
        /// </summary>
        public static void ExportScript(
            ScriptExportableItemNameData itemNameData,
            ITEDatabaseService context = null,
            ExportingOptions options = null)
        {
            // Create exporter configured to export Script entity JSON container to JSON file
            var exporter = new JsonScriptExporterV1(
                itemNameData, context, options);

            // Export the script
            exporter.DoExport();

        }
        #endregion

        #endregion


    }
}
