using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Services;
using GALMEZA.TestExecutive.Exporting.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Exporting
{
    /// <summary>
    /// Exporter that also takes items by name: each name is looked up through the loader made by
    /// CreateEntityLoader, and the loaded items are then written as the base exporter writes them.
    /// </summary>
    public abstract class JsonExporterBase<TInput, TNameData, TLoader, TExportEntity> : JsonExporterBase<TInput, TExportEntity>
        where TInput : class, INameData
        where TNameData : ExportableItemNameData
        where TLoader : ITEEntityLoader<TInput>
    {
        #region Properties
        /// <summary>
        /// The names to load and export; null when the items were given already loaded.
        /// </summary>
        public IEnumerable<TNameData> InputNameData { get; }

        /// <summary>
        /// The database the names are looked up in; when null, a new TEDatabaseService is used.
        /// </summary>
        public ITEDatabaseService Context { get; }
        #endregion


        #region Constructors
        public JsonExporterBase(IEnumerable<TNameData> inputNameData, ITEDatabaseService ctx = null, ExportingOptions options = null) :
            base(new List<ExportableItemData<TInput>>(), options)
        {
            InputNameData = inputNameData ?? throw new ArgumentNullException(nameof(inputNameData));
            Context = ctx;
        }

        public JsonExporterBase(TNameData inputNameData, ITEDatabaseService ctx = null, ExportingOptions options = null) :
            this(new List<TNameData>() { inputNameData }, ctx, options)
        {
        }

        public JsonExporterBase(IEnumerable<ExportableItemData<TInput>> inputs, ExportingOptions options = null) : base(inputs, options)
        {
        }

        public JsonExporterBase(ExportableItemData<TInput> input, ExportingOptions options = null) : base(input, options)
        {
        }
        #endregion


        #region Member Methods
        /// <summary>
        /// Makes the loader for one name.
        /// </summary>
        public abstract TLoader CreateEntityLoader(TNameData singleInputNameData);

        /// <summary>
        /// Items given by name are all loaded first, so a name missing from the database stops the
        /// export before any file is written.
        /// </summary>
        public override void DoExport()
        {
            if (InputNameData != null)
            {
                if (Context != null)
                {
                    InputParams = LoadInputParams(Context);
                }
                else
                {
                    using (var context = new TEDatabaseService())
                        InputParams = LoadInputParams(context);
                }

                if (_cancellationToken.IsCancellationRequested)
                {
                    Log.Information("Export of {Type} items cancelled before writing.", typeof(TInput).Name);
                    return;
                }
            }
            base.DoExport();
        }

        private List<ExportableItemData<TInput>> LoadInputParams(ITEDatabaseService context)
        {
            var stateMgr = new SyncExportingStateMgr(_cancellationToken);
            var inputParams = new List<ExportableItemData<TInput>>();
            foreach (var nameData in InputNameData)
            {
                if (stateMgr.IsStopped())
                    break;

                if (nameData == null)
                    throw new ArgumentNullException(nameof(nameData));

                var item = CreateEntityLoader(nameData).LoadItem(context, nameData.Name);
                inputParams.Add(new ExportableItemData<TInput>(item, nameData.Filepath));
            }
            return inputParams;
        }
        #endregion
    }
}
