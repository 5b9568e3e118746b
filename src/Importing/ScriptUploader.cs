/*
 * Upload builds a new Script and its whole step tree in memory through AddStep, which recurses
 * over the children in Position order and resolves each method, state and table row by name, first
 * in the resource mapper and then in the database context. Only after that does Upload look for a
 * stored script of the same name. It reuses that script if merging is allowed, the kind matches
 * and IsEqual finds the same tree; otherwise it adds the built script to Context.Scripts. Result
 * records the outcome as Created, Renamed or Reused.
 */
using GALMEZA.CommonModels.Importing;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Stores an importable script or state with its step tree. Its steps find their methods,
    /// states and table rows by name, first among those the resource mapper holds, then in the
    /// database. An existing item of its name and kind whose steps are equal is reused; otherwise
    /// the item is stored under a new unique name.
    /// </summary>
    public class ScriptUploader : TEUploaderBase<IImportableScript, ScriptImportResult>
    {
        /// <summary>
        /// This uploader only reads the mapper and never adds to it. A mapper filled by the caller,
        /// for example with states uploaded earlier in the batch, lets this item find those states
        /// by name.
        /// </summary>
        private readonly ScriptResourceMapper _resourceMapper;

        public ScriptUploader(ITEDatabaseService context, IImportableScript importableScript, UploadParams uploadParams,
            ScriptResourceMapper resourceMapper = null)
            : base(context, importableScript, uploadParams)
        {
            _resourceMapper = resourceMapper ?? new ScriptResourceMapper();
        }

        /// <inheritdoc/>
        public override void Upload()
        {
            // The tree is built before the name lookup because IsEqual compares against it. An
            // unknown method, state or row throws here, before anything is added to
            // Context.Scripts.
            var script = new Script { Name = Item.Name, IsState = Item.IsState };
            AddStep(script, null, Item.MainStep ?? throw new InvalidOperationException($"Script '{Item.Name}' has no main step."));

            var existing = FindItem(Context.Scripts, s => s.Name == Item.Name);
            // All four conditions must hold for reuse. A stored state never stands in for an
            // imported script of the same name, or the other way round, even if their steps match.
            if (existing != null && Params.CanMerge && existing.IsState == script.IsState && IsEqual(existing, script))
            {
                Result = new ScriptImportResult { ResultObj = existing, Result = ImportResult.Reused };
                return;
            }

            if (existing != null)
            {
                script.Name = GetValidName(Context.Scripts, Item.Name, s => s.Name);
            }
            Context.Scripts.Add(script);
            // Renamed also covers an equal stored script when CanMerge is false, because any
            // existing item of that name forces a new name.
            Result = new ScriptImportResult { ResultObj = script, Result = existing == null ? ImportResult.Created : ImportResult.Renamed };
        }

        /// <summary>
        /// Each step goes both into the flat script.Steps list and into its parent's Children. The
        /// file's Position is copied as it is, not renumbered.
        /// </summary>
        private void AddStep(Script script, Step parent, IImportableStep importableStep)
        {
            var step = new Step
            {
                Name = importableStep.Name,
                Position = importableStep.Position,
                Script = script,
                Parent = parent,
                IsEnabled = importableStep.Enabled,
                Timeout = importableStep.Timeout,
                MaxAttempts = importableStep.MaxAttempts,
                DiscardGroupOnFail = importableStep.DiscardGroupOnFail,
                RunUntilPassed = importableStep.RunUntilPassed,
                UseChildrenResult = importableStep.UseChildrenResult,
                ReportResults = importableStep.ReportResults,
                ExecChildrenCond = importableStep.ExecChildrenCond,
                Method = string.IsNullOrEmpty(importableStep.MethodName) ? null : GetMethod(importableStep.MethodName),
                State = string.IsNullOrEmpty(importableStep.StateName) ? null : GetState(importableStep.StateName),
            };
            script.Steps.Add(step);
            parent?.Children.Add(step);

            foreach (var value in importableStep.ParameterValues ?? [])
            {
                // A parameter value needs a method. On a step with no method, step.Method is null,
                // so the lookup yields null and throws just as for an unknown parameter name.
                var parameter = step.Method?.Parameters.FirstOrDefault(p => p.Name == value.MethodParamName)
                    ?? throw new InvalidOperationException($"Step '{step.Name}' of script '{Item.Name}' gives a value to "
                        + $"'{value.MethodParamName}', which is no parameter of its method '{importableStep.MethodName}'.");
                var data = string.IsNullOrEmpty(value.DataTableName) ? null : GetData(value.DataTableName, value.DataTableKey);
                // When the file gives no raw value, the value falls back to the row's key cell
                // value. For Data.Limit=Limits,Max, Value is the Value of the Max cell, and Data
                // is set to that cell.
                step.ParameterValues.Add(new ParameterValue
                {
                    Step = step,
                    MethodParameter = parameter,
                    Value = value.RawValue ?? data?.Value,
                    IsUserVisible = value.ExplicitIsUserVisible ?? true,
                    Data = data,
                });
            }

            foreach (var child in (importableStep.Children ?? []).OrderBy(c => c.Position))
            {
                AddStep(script, step, child);
            }
        }

        private Method GetMethod(string name)
        {
            var method = _resourceMapper.MethodMapper.GetLoadedItem(name)
                ?? FindItem(Context.Methods, m => m.Name == name)
                ?? throw new InvalidOperationException($"Method '{name}' needed by script '{Item.Name}' is not stored.");
            // Only a method with a nonzero Id has its parameters loaded through the context. A
            // method with Id 0 is used with the parameters it already holds.
            if (method.Id != 0)
            {
                Context.LoadMethodParameters(method);
            }
            return method;
        }

        private Script GetState(string name)
        {
            // A mapper entry is taken as it is, but a database match must have IsState set. A
            // stored script that only shares the name does not count.
            return _resourceMapper.StateMapper.GetLoadedItem(name)
                ?? FindItem(Context.Scripts, s => s.IsState && s.Name == name)
                ?? throw new InvalidOperationException($"State '{name}' needed by script '{Item.Name}' is not stored.");
        }

        private Data GetData(string tableName, string key)
        {
            // Rows brought in by the file are keyed by the pair of table name and key, so the same
            // key in two tables stays apart.
            var data = _resourceMapper.DataCellMapper.GetLoadedItem((tableName, key));
            if (data != null)
            {
                return data;
            }

            var table = FindItem(Context.DataTables, t => t.Name == tableName)
                ?? throw new InvalidOperationException($"Data table '{tableName}' needed by script '{Item.Name}' is not stored.");
            if (table.Id != 0)
            {
                Context.LoadKeysRowValues(table);
            }
            // The row is the key cell whose Value equals the file's key exactly, with no case
            // folding.
            return table.GetDataKeys().FirstOrDefault(k => k.Value == key)
                ?? throw new InvalidOperationException($"Data table '{tableName}' has no row '{key}' needed by script '{Item.Name}'.");
        }

        /// <summary>
        /// Whether a stored script has the same step tree as the imported one: the same steps with
        /// the same settings, methods, states and parameter values.
        /// </summary>
        private bool IsEqual(Script existing, Script imported)
        {
            // A nonzero Id means the stored script's steps are loaded through the context before
            // the trees are compared.
            if (existing.Id != 0)
            {
                Context.LoadScriptSteps(existing, true);
            }
            return AreEqual(existing.GetRootStep(), imported.GetRootStep());
        }

        /// <summary>
        /// Steps are compared field by field, with methods, states and rows compared with ==.
        /// Children are paired after both lists are sorted by Position, and the comparison recurses
        /// into each pair. Parameter values must have equal counts, and each imported value needs
        /// some stored value with the same parameter, value, visibility and row.
        /// </summary>
        private static bool AreEqual(Step existing, Step imported)
        {
            // Two missing steps are equal; one missing and one present are not.
            if (existing == null || imported == null) return existing == imported;

            var existingChildren = existing.Children.OrderBy(s => s.Position).ToList();
            var importedChildren = imported.Children.OrderBy(s => s.Position).ToList();
            return existing.Name == imported.Name
                && existing.Position == imported.Position
                && existing.IsEnabled == imported.IsEnabled
                && existing.Timeout == imported.Timeout
                && existing.MaxAttempts == imported.MaxAttempts
                && existing.DiscardGroupOnFail == imported.DiscardGroupOnFail
                && existing.RunUntilPassed == imported.RunUntilPassed
                && existing.UseChildrenResult == imported.UseChildrenResult
                && existing.ReportResults == imported.ReportResults
                && existing.ExecChildrenCond == imported.ExecChildrenCond
                && existing.Method == imported.Method
                && existing.State == imported.State
                && existing.ParameterValues.Count == imported.ParameterValues.Count
                && imported.ParameterValues.All(iv => existing.ParameterValues.Any(ev => ev.MethodParameter == iv.MethodParameter
                    && ev.Value == iv.Value && ev.IsUserVisible == iv.IsUserVisible && ev.Data == iv.Data))
                && existingChildren.Count == importedChildren.Count
                && existingChildren.Zip(importedChildren).All(pair => AreEqual(pair.First, pair.Second));
        }
    }
}
