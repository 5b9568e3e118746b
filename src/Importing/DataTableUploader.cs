using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Importing;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Test_Executive;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Extensions;
using GALMEZA.TestExecutive.Importing.Enums;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Stores an importable data table. When a table of its name exists and its shared columns have
    /// the same types, the table is merged: new columns are added (compatible), every row whose key
    /// is new is added, a row equal to the stored one is reused, and a row whose values differ is
    /// added under a new unique key. A table whose shared columns differ in type, or any table when
    /// merging is not allowed, is stored under a new unique name.
    /// </summary>
    public class DataTableUploader : TEUploaderBase<IImportableDataTable, DataTableImportResult>
    {
        /// <summary>
        /// The name of the key column of a new table.
        /// </summary>
        public const string KeyColumnName = "Key";

        public DataTableUploader(ITEDatabaseService context, IImportableDataTable importableDataTable, UploadParams uploadParams)
            : base(context, importableDataTable, uploadParams)
        {
        }

        /// <inheritdoc/>
        public override void Upload()
        {
            var existing = FindItem(Context.DataTables, t => t.Name == Item.Name);
            if (existing == null)
            {
                Result = new DataTableImportResult { ResultObj = AddTable(Item.Name), Result = ImportResult.Created };
                return;
            }

            if (existing.Id != 0)
            {
                Context.LoadKeysRowValues(existing);
            }

            var comparison = Params.CanMerge ? Compare(existing) : ColumnComparisonResult.CreateIncompatibleResult();
            var keyDataList = Item.KeyDataList.ToList();
            var response = comparison.MergeCond switch
            {
                ImportMergeResult.Consistent => ColumnMergeResponse.CreateEqualResponse(existing,
                    new ColumnCompatibleData(null, keyDataList, comparison.CommonParameters, comparison.UncommonParameters)),
                ImportMergeResult.Compatible => ColumnMergeResponse.CreateCompatibleResponse(existing,
                    new ColumnCompatibleData(comparison.NewParameters, keyDataList, comparison.CommonParameters, comparison.UncommonParameters)),
                _ => ColumnMergeResponse.CreateIncompatibleResponse(GetValidName(Context.DataTables, Item.Name, t => t.Name)),
            };

            if (response.MergeCond == ImportMergeResult.Incompatible)
            {
                Result = new DataTableImportResult { ResultObj = AddTable(response.ValidName), Result = ImportResult.Renamed };
                return;
            }

            var mergedData = new DataTableMergedData();
            var hasChanged = MergeTable(response.ConsistentData, response.CompatibleData, mergedData);
            Result = new DataTableImportResult
            {
                ResultObj = response.ConsistentData,
                Result = response.MergeCond == ImportMergeResult.Consistent && !hasChanged ? ImportResult.Reused : ImportResult.Merged,
                MergedData = mergedData,
            };
        }

        /// <summary>
        /// Compares the non-key columns of the stored table with the imported ones: incompatible
        /// when a shared column has another type, compatible when the import adds columns, equal
        /// otherwise.
        /// </summary>
        private ColumnComparisonResult Compare(DataTable existing)
        {
            var existingColumns = existing.GetNonKeyColumns();
            var commonColumns = new List<CommonColumnResult>();
            var newColumns = new List<IColumnData>();
            foreach (var importedColumn in Item.NonKeyColumnList)
            {
                var existingColumn = existingColumns.FirstOrDefault(c => c.Name == importedColumn.Name);
                if (existingColumn == null)
                {
                    newColumns.Add(importedColumn);
                    continue;
                }
                if (existingColumn.DataType != importedColumn.DataType)
                {
                    return ColumnComparisonResult.CreateIncompatibleResult();
                }
                commonColumns.Add(new CommonColumnResult(existingColumn, importedColumn));
            }

            var uncommonColumns = existingColumns.Where(c => commonColumns.All(cc => cc.ExistingColumn != c)).ToList();
            return newColumns.Count == 0
                ? ColumnComparisonResult.CreateEqualResult(commonColumns, uncommonColumns)
                : ColumnComparisonResult.CreateCompatibleResult(newColumns, commonColumns, uncommonColumns);
        }

        private DataTable AddTable(string name)
        {
            var table = new DataTable { Name = name };
            table.KeyColumn = new Column { Name = KeyColumnName, DataType = DataType.String, Position = 0 };
            foreach (var column in Item.NonKeyColumnList.OrderBy(c => c.Position))
            {
                AddColumn(table, column);
            }
            foreach (var keyData in Item.KeyDataList)
            {
                AddRow(table, keyData.Value, keyData);
            }
            Context.DataTables.Add(table);
            return table;
        }

        /// <summary>
        /// Adds the new columns and the rows of the import to a stored table.
        /// </summary>
        /// <returns>True when a column or a row was added.</returns>
        private bool MergeTable(DataTable table, ColumnCompatibleData compatibleData, DataTableMergedData mergedData)
        {
            var storedKeys = table.GetDataKeys().ToList();
            var keys = storedKeys.ToList();
            var newColumns = compatibleData.NewColumns.OrderBy(c => c.Position).Select(c => AddColumn(table, c)).ToList();
            var hasChanged = newColumns.Count > 0;
            var importedRowByKey = new Dictionary<Data, IReadableCellData>();

            foreach (var keyData in compatibleData.KeyDataList)
            {
                var existingKey = keys.FirstOrDefault(k => k.Value == keyData.Value);
                KeyMergeResponse keyResponse = null;
                if (existingKey != null)
                {
                    keyResponse = HasSameValues(existingKey, keyData, compatibleData.CommonColumns)
                        ? KeyMergeResponse.CreateEqualResponse(existingKey)
                        : KeyMergeResponse.CreateIncompatibleResponse(NameConditions.GetValidName(keyData.Value, n => keys.Any(k => k.Value == n)));
                }
                if (keyResponse?.MergeCond == ImportMergeResult.Consistent)
                {
                    importedRowByKey[keyResponse.ConsistentKeyData] = keyData;
                    continue;
                }

                var newKey = AddRow(table, keyResponse?.ValidName ?? keyData.Value, keyData);
                keys.Add(newKey);
                hasChanged = true;
                if (keyResponse != null)
                {
                    mergedData.OriginalNameDataDic[newKey] = keyData.Value;
                }
            }

            // The stored rows get a cell in each new column: the imported value of an equal row,
            // else the column's default.
            foreach (var key in storedKeys)
            {
                foreach (var column in newColumns)
                {
                    var importedValue = importedRowByKey.GetValueOrDefault(key)?.RowValues.FirstOrDefault(c => c.ColumnName == column.Name)?.Value;
                    AddCell(table, column, key, importedValue ?? column.DataType.GetImportingDefaultValue());
                }
            }
            return hasChanged;
        }

        private static bool HasSameValues(Data existingKey, IReadableCellData keyData, IEnumerable<CommonColumnResult> commonColumns)
        {
            return commonColumns.All(cc =>
                existingKey.RowValues.FirstOrDefault(d => d.Column == cc.ExistingColumn)?.Value
                == keyData.RowValues.FirstOrDefault(c => c.ColumnName == cc.ImportedColumn.Name)?.Value);
        }

        private static Column AddColumn(DataTable table, IColumnData columnData)
        {
            var column = new Column
            {
                Name = columnData.Name,
                DataType = columnData.DataType,
                Position = table.GetNonKeyColumns().Count + 1,
                DataTable = table,
            };
            table.Columns.Add(column);
            return column;
        }

        /// <summary>
        /// Adds a row: its key cell, and a cell in every non-key column, holding the imported value
        /// or the column's default.
        /// </summary>
        private static Data AddRow(DataTable table, string keyValue, IReadableCellData keyData)
        {
            var key = new Data { Value = keyValue, Column = table.KeyColumn, DataTable = table };
            table.KeyColumn.DataValues.Add(key);
            foreach (var column in table.GetNonKeyColumns())
            {
                var cell = keyData.RowValues?.FirstOrDefault(c => c.ColumnName == column.Name);
                AddCell(table, column, key, cell?.Value ?? column.DataType.GetImportingDefaultValue());
            }
            return key;
        }

        private static void AddCell(DataTable table, Column column, Data key, string value)
        {
            var cell = new Data { Value = value, Column = column, DataTable = table, Key = key };
            column.DataValues.Add(cell);
            key.RowValues.Add(cell);
        }
    }
}
