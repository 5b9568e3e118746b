using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using GALMEZA.TestExecutive.Importing.Utilities;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Reads a test method from an INI file. The first section, [Method], holds Name and Version;
    /// every further section is a parameter named like the section, in file order, with DataType,
    /// IsOptional (0/1), DefaultValue, MinValue, MaxValue and UnitOfMeasure.
    /// </summary>
    public class MethodIniDataParser : IniDataParserBase
    {
        /// <summary>
        /// The name of the first section of a method file.
        /// </summary>
        public const string MethodSectionName = "Method";

        private readonly string _explicitName;

        /// <summary>
        /// The method read by <see cref="Parse"/>.
        /// </summary>
        public IImportableMethod ParsedItem { get; private set; }

        /// <summary>
        /// Whether a file whose first section has this name holds a method.
        /// </summary>
        public static bool HasValidContent(string sectionName) =>
            string.Equals(sectionName, MethodSectionName, StringComparison.OrdinalIgnoreCase);

        public MethodIniDataParser(string filepath, string explicitName = null) : base(filepath)
        {
            _explicitName = explicitName;
        }

        /// <summary>
        /// Reads the file into <see cref="ParsedItem"/>.
        /// </summary>
        public void Parse()
        {
            var sections = GetSections(HasValidContent, MethodSectionName);
            var methodKeys = sections[0].Keys;
            var method = new MethodIniData(
                _explicitName ?? TEParseUtilities.GetOldModelImportedParsedValue<string>(methodKeys[NameKey]),
                Filepath,
                TEParseUtilities.GetOldModelImportedParsedValue(methodKeys[VersionKey], 0, false));

            foreach (var section in sections.Skip(1))
            {
                var keys = section.Keys;
                method.Parameters.Add(new MethodParameterIniData
                {
                    Name = section.SectionName,
                    DataType = TEParseUtilities.GetOldModelImportedParsedValue<DataType>(keys["DataType"]),
                    IsOptional = TEParseUtilities.GetOldModelImportedParsedValue(keys["IsOptional"], false, false),
                    DefaultValue = keys["DefaultValue"],
                    MinValue = keys["MinValue"],
                    MaxValue = keys["MaxValue"],
                    UnitOfMeasure = keys["UnitOfMeasure"],
                    Position = method.Parameters.Count,
                });
            }
            ParsedItem = method;
        }
    }
}
