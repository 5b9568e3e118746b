/*
 * Step read from an INI source, holding execution settings, a method or state to run, parameter
 * values and nested child steps. The constructor sets default values, and SetChildren replaces the
 * child list only when every new child is a StepIniData.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class StepIniData : LegacyImportableStepData, IImportableStep
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public int Timeout { get; set; }
        public int Position { get; set; }
        public int MaxAttempts { get; set; }
        public bool DiscardGroupOnFail { get; set; }
        public bool RunUntilPassed { get; set; }
        public bool UseChildrenResult { get; set; }
        public bool ReportResults { get; set; }
        public List<StepIniData> Children { get; set; }

        public string MethodName { get; set; }
        public string StateName { get; set; }

        public List<ParameterValueIniData> ParameterValues { get; set; }
        public string SearchableName { get; set; }

        //Interface Accessors
        IEnumerable<IImportableStep> IImportableStep.Children => Children;
        IEnumerable<IImportablePValue> IImportableStep.ParameterValues => ParameterValues;

        public StepIniData(string name, string searchableName = null)
        {
            // Rejects null, empty and whitespace-only names such as " ", so every step has a
            // usable Name.
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException($"'{nameof(name)}' cannot be null or whitespace.", nameof(name));

            Name = name;
            // With no searchable name given, the step is found by Name. For example, new
            // StepIniData("Init") gives SearchableName "Init".
            SearchableName = searchableName ?? name;
            Enabled = true;
            MaxAttempts = 1;
            DiscardGroupOnFail = false;
            ReportResults = true;
            Timeout = 0;
            RunUntilPassed = false;
            // ExecuteSubsteps is false, so ExecChildrenCond starts as Always.
            // ExecuteSubstepsCondition true takes effect only once ExecuteSubsteps is switched on,
            // and then it gives Pass.
            ExecuteSubsteps = false;
            ExecuteSubstepsCondition = true;
            UseChildrenResult = false;
            // Empty strings rather than null, so code that reads the name of the method or state
            // to run does not meet null.
            MethodName = string.Empty;
            StateName = string.Empty;
            Children = [];
            ParameterValues = [];
        }

        public void SetChildren(IEnumerable<IImportableStep> newChildren)
        {
            // Checks every element before assigning, so a bad element throws and Children stays as
            // it was. newChildren is enumerated twice.
            if (newChildren.Any(c => c is not StepIniData))
                throw new ArgumentException("Children parameters is not of a valid type.");

            // A new list is built, so the caller's collection and Children do not share later
            // changes.
            Children = [.. newChildren.Cast<StepIniData>()];
        }
    }
}
