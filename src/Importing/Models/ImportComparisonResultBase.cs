/*
 * Result of a comparison during import: a merge condition plus the parameters that are new.
 */
using System.Collections.Generic;
using GALMEZA.TestExecutive.Importing.Enums;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ImportComparisonResultBase<TParameter>
    {
        public ImportMergeResult MergeCond { get; init; }
        public ICollection<TParameter> NewParameters { get; init; }
    }
}
