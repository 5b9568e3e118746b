/*
 * Step read from version-0 JSON. It inherits the legacy child-execution flags and holds nested
 * child steps and parameter values.
 */
using GALMEZA.TestExecutive.Importing.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ParsedStepJsonDataV0 : LegacyImportableStepData, IImportableStep
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public int Timeout { get; set; }
        public int MaxAttempts { get; set; }
        public bool DiscardGroupOnFail { get; set; }
        public bool RunUntilPassed { get; set; }
        public bool UseChildrenResult { get; set; }
        public bool ReportResults { get; set; }
        public string MethodName { get; set; }
        public string StateName { get; set; }
        public int Position { get; set; }
        public List<ParsedStepJsonDataV0> Children { get; set; }
        /// <summary>
        /// Get-only, so the list instance is fixed after construction, and values can only be added
        /// to or removed from it.
        /// </summary>
        public List<ParsedParameterValueJsonDataV0> ParameterValues { get; }

        //Interface accessors
        IEnumerable<IImportableStep> IImportableStep.Children => Children;
        IEnumerable<IImportablePValue> IImportableStep.ParameterValues => ParameterValues;

        public ParsedStepJsonDataV0()
        {
            Children = [];
            ParameterValues = [];
        }

        public void SetChildren(IEnumerable<IImportableStep> newChildren)
        {
            // Every element is checked before anything is assigned. On a mismatch the exception
            // leaves Children untouched. Note that newChildren is enumerated twice.
            if (newChildren.Any(c => c is not ParsedStepJsonDataV0))
                throw new ArgumentException("Children parameters are not of a valid type.");

            // Builds a new list from the source. Later changes to that source collection do not
            // reach Children, but the step objects are shared.
            Children = [.. newChildren.Cast<ParsedStepJsonDataV0>()];
        }
    }
}
