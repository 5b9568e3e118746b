using IniParser.Model;
using IniParser;
using Serilog;
using System;
using System.IO;
using System.Linq;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Parses the whole INI file once at construction so derived parsers work on IniData.
    /// </summary>
    public abstract class IniDataParserBase : TEDataParserBase
    {
        protected IniData IniData { get; }

        public override ImportFileType ImportFileExtType => ImportFileType.Ini;

        public IniDataParserBase(string filepath) : base(filepath) 
        {
            IniData = ReadIniFile(Filepath);
        }

        protected static IniData ReadIniFile(string filepath)
        {
            FileIniDataParser parser = new FileIniDataParser();
            // Repeated keys do not fail the parse; the later value replaces the earlier one.
            parser.Parser.Configuration.AllowDuplicateKeys = true;
            parser.Parser.Configuration.OverrideDuplicateKeys = true;
            parser.Parser.Configuration.SkipInvalidLines = true;
            // With exceptions off, a failed parse shows up as a null result, and the collected
            // errors are logged below.
            parser.Parser.Configuration.ThrowExceptionsOnError = false;
            
            // Checked after setup but before reading, so a missing file throws here.
            if (!File.Exists(filepath)) throw new InvalidOperationException($"File with path '{filepath}' does not exist.");
            IniData iniData = parser.ReadFile(filepath);
            if (iniData == null)
            {
                foreach (Exception ex in parser.Parser.Errors)
                {
                    Log.Error(ex, "Ini data error while parsing");
                }
                throw new InvalidOperationException($"Could not get ini data from filepath '{filepath}'.");
            }
            return iniData;
        }

        /// <summary>
        /// The key of the first section that holds the item name.
        /// </summary>
        protected const string NameKey = "Name";

        /// <summary>
        /// The key of the first section that holds the file version.
        /// </summary>
        protected const string VersionKey = "Version";

        /// <summary>
        /// Gets the sections in file order, after checking that the first one names the expected
        /// kind.
        /// </summary>
        protected List<SectionData> GetSections(Func<string, bool> isValidFirstSection, string firstSectionName)
        {
            var sections = IniData.Sections.ToList();
            if (sections.Count == 0 || !isValidFirstSection(sections[0].SectionName))
            {
                throw new InvalidOperationException($"File with path '{Filepath}' must start with the section [{firstSectionName}].");
            }
            return sections;
        }
    }
}
