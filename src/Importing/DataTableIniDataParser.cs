using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using GALMEZA.TestExecutive.Importing.Utilities;
using GALMEZA.CommonModels.Test_Executive;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Reads a data table from an INI file. The first section, [DataTable], holds Name and Version;
    /// the section [Columns] lists each non-key column as Name=DataType, in file order; every
    /// further section is a row whose section name is its key and whose keys are the column values.
    /// </summary>
    public class DataTableIniDataParser : IniDataParserBase
    {
        /// <summary>
        /// The name of the first section of a data table file.
        /// </summary>
        public const string DataTableSectionName = "DataTable";

        /// <summary>
        /// The name of the section that lists the non-key columns.
        /// </summary>
        public const string ColumnsSectionName = "Columns";

        private readonly string _explicitName;
        private readonly IEnumerable<string> _requestedKeys;
        private readonly bool _createMissingRequestedKeys;
        private readonly Dictionary<string, string> _desiredKeyNameDic;

        /// <summary>
        /// The table read by <see cref="Parse"/>.
        /// </summary>
        public IImportableDataTable ParsedItem { get; private set; }

        /// <summary>
        /// Whether a file whose first section has this name holds a data table.
        /// </summary>
        public static bool HasValidContent(string sectionName) =>
            string.Equals(sectionName, DataTableSectionName, StringComparison.OrdinalIgnoreCase);

        /// <param name="filepath">The file to read.</param>
        /// <param name="explicitName">The name to import the table under instead of its own, or null.</param>
        /// <param name="requestedKeys">The keys of the rows to read; null reads every row.</param>
        /// <param name="createMissingRequestedKeys">Whether a requested key missing in the file gets a row of default values.</param>
        /// <param name="desiredKeyNameDic">New names of keys, by their name in the file.</param>
        public DataTableIniDataParser(string filepath, string explicitName = null, IEnumerable<string> requestedKeys = null,
            bool createMissingRequestedKeys = false, Dictionary<string, string> desiredKeyNameDic = null) : base(filepath)
        {
            _explicitName = explicitName;
            _requestedKeys = requestedKeys;
            _createMissingRequestedKeys = createMissingRequestedKeys;
            _desiredKeyNameDic = desiredKeyNameDic;
        }

        /// <summary>
        /// Reads the file into <see cref="ParsedItem"/>.
        /// </summary>
        public void Parse()
        {
            var sections = GetSections(HasValidContent, DataTableSectionName);
            var tableKeys = sections[0].Keys;
            var table = new DataTableIniData(
                _explicitName ?? TEParseUtilities.GetOldModelImportedParsedValue<string>(tableKeys[NameKey]),
                Filepath,
                TEParseUtilities.GetOldModelImportedParsedValue(tableKeys[VersionKey], 0, false));

            var columnSection = sections.FirstOrDefault(s => s.SectionName == ColumnsSectionName)
                ?? throw new InvalidOperationException($"File with path '{Filepath}' has no section [{ColumnsSectionName}].");
            foreach (var key in columnSection.Keys)
            {
                table.NonKeyColumnList.Add(new ColumnIniData
                {
                    Name = key.KeyName,
                    DataType = TEParseUtilities.GetOldModelImportedParsedValue<DataType>(key.Value),
                    Position = table.NonKeyColumnList.Count,
                });
            }

            var rowSections = sections.Skip(1).Where(s => s != columnSection)
                .Where(s => _requestedKeys == null || _requestedKeys.Contains(s.SectionName));
            foreach (var section in rowSections)
            {
                var unknownKey = section.Keys.FirstOrDefault(k => table.NonKeyColumnList.All(c => c.Name != k.KeyName));
                if (unknownKey != null)
                {
                    throw new InvalidOperationException($"Could not find any column with name '{unknownKey.KeyName}' needed for row with key '{section.SectionName}'.");
                }
                table.KeyDataList.Add(CreateRow(table, section.SectionName, c => section.Keys[c.Name]
                    ?? throw new InvalidOperationException($"Could not find any row value for the column '{c.Name}' in row with key '{section.SectionName}'.")));
            }

            if (_requestedKeys != null && _createMissingRequestedKeys)
            {
                foreach (var missingKey in _requestedKeys.Except(rowSections.Select(s => s.SectionName)).ToList())
                {
                    table.KeyDataList.Add(CreateRow(table, missingKey, c => c.DataType.GetImportingDefaultValue()));
                }
            }

            ParsedItem = table;
        }

        private DtKeyIniData CreateRow(DataTableIniData table, string key, Func<ColumnIniData, string> getValue)
        {
            return new DtKeyIniData
            {
                Value = _desiredKeyNameDic != null && _desiredKeyNameDic.TryGetValue(key, out var desiredKey) ? desiredKey : key,
                RowValues = table.NonKeyColumnList.Select(c => new DtCellIniData { Value = getValue(c), Column = c }).ToList(),
            };
        }
    }
}
