/*
 * Turns a version-0 JSON data table, with its definition under "data_table" and its rows under
 * "table_content", into an importable table. ToImportableItem treats the first listed column as
 * the key column and renumbers the rest from zero. It then turns each row into its key value plus
 * its other cells, each matched to its column by file id. GetKeyByDataId maps every cell's data
 * file id to its row's key. Both methods use GetKeyCell, which throws when a row lacks a key cell.
 */
using System.Collections.Generic;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing
{
    public class DataTableJsonContainerV0 : JsonContainerBase<DataTableJsonDataV0, IImportableDataTable>
    {
        [JsonProperty("data_table")] public override DataTableJsonDataV0 ParsedItem { get; set; }
        [JsonProperty("table_content")] public List<DTRowJsonDataContainerV0> Rows { get; set; }

        /// <summary>
        /// The first column of "columns" is the key column; the others are the non-key columns, in
        /// their order. Cells find their column by its file id.
        /// </summary>
        public override IImportableDataTable ToImportableItem()
        {
            var columns = ParsedItem.ColumnList ?? [];
            if (columns.Count == 0)
            {
                throw new InvalidOperationException($"Data table '{ParsedItem.Name}' has no key column.");
            }

            var keyColumn = columns[0];
            var nonKeyColumns = columns.Skip(1).ToList();
            for (var i = 0; i < nonKeyColumns.Count; i++)
            {
                // Positions start at zero after the key column: columns [K, A, B] give A=0 and
                // B=1.
                nonKeyColumns[i].Position = i;
            }
            // Throws if two non-key columns share a file id.
            var columnDic = nonKeyColumns.ToDictionary(c => c.FileId);

            var keyDataList = new List<IReadableCellData>();
            foreach (var row in Rows ?? [])
            {
                var keyCell = GetKeyCell(row, keyColumn);
                // Only the key cell itself is left out of the row values, and each other cell must
                // name a column in columnDic or the lookup throws.
                keyDataList.Add(new ParsedDtKeyJsonData
                {
                    Value = keyCell.CellContent.Value,
                    RowValues = row.DataList.Where(c => c != keyCell)
                        .Select(c => new ParsedDtCellJsonData { Value = c.CellContent.Value, Column = columnDic[c.ColumnFileId] })
                        .ToList(),
                });
            }

            return new ParsedDataTableJsonData
            {
                Name = ParsedItem.Name,
                NonKeyColumnList = nonKeyColumns,
                KeyDataList = keyDataList,
            };
        }

        /// <summary>
        /// Gets the row key of every cell file id, for the values that refer to a row by a cell.
        /// </summary>
        public Dictionary<int, string> GetKeyByDataId()
        {
            var keyColumn = ParsedItem.ColumnList?.FirstOrDefault();
            var keyByDataId = new Dictionary<int, string>();
            if (keyColumn == null)
            {
                // Without a key column no row key exists, so every id stays unmapped.
                return keyByDataId;
            }

            foreach (var row in Rows ?? [])
            {
                var key = GetKeyCell(row, keyColumn).CellContent.Value;
                foreach (var cell in row.DataList)
                {
                    // A data file id seen again in a later row takes that row's key.
                    keyByDataId[cell.DataFileId] = key;
                }
            }
            return keyByDataId;
        }

        private DTRowJsonDataV0 GetKeyCell(DTRowJsonDataContainerV0 row, DTColumnJsonDataV0 keyColumn)
        {
            // A null cell list also ends in the exception; with several matching cells the first
            // wins.
            return row.DataList?.FirstOrDefault(c => c.ColumnFileId == keyColumn.FileId)
                ?? throw new InvalidOperationException($"A row of data table '{ParsedItem.Name}' has no value for the key column '{keyColumn.Name}'.");
        }
    }
}
