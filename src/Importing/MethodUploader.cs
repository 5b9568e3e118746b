/*
 * Stores one importable method in the database context by creating it, reusing a stored one,
 * extending one or storing a renamed copy. Upload looks the method up by name and creates it when
 * there is no match. Otherwise Merge loads the stored parameters when needed, and Compare
 * classifies them against the imported ones. The resulting response decides which entity is
 * returned. AddMethod and AddParameters build new methods and added parameters, which are only
 * added to the context's method set here.
 */
using GALMEZA.CommonModels.Importing;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Importing.Enums;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Stores an importable method. An existing method of its name with the same parameters is
    /// reused; one whose parameters the imported method all keeps, adding others, gets the added
    /// ones; otherwise, or when merging is not allowed, the method is stored under a new unique name.
    /// </summary>
    public class MethodUploader : TEUploaderBase<IImportableMethod, MethodImportResult>
    {
        public MethodUploader(ITEDatabaseService context, IImportableMethod importableMethod, UploadParams uploadParams)
            : base(context, importableMethod, uploadParams)
        {
        }

        /// <inheritdoc/>
        public override void Upload()
        {
            var existing = FindItem(Context.Methods, m => m.Name == Item.Name);
            if (existing == null)
            {
                // With no method of this name, a new one is built from every imported parameter
                // and reported as created.
                Result = new MethodImportResult { ResultObj = AddMethod(Item.Name), Result = ImportResult.Created };
                return;
            }

            var response = Merge(existing);
            // Consistent reuses the stored method unchanged, and Compatible appends only the new
            // parameters to it. Any other outcome stores a fresh method under the unique name
            // Merge chose.
            var method = response.MergeCond switch
            {
                ImportMergeResult.Consistent => response.ConsistentData,
                ImportMergeResult.Compatible => AddParameters(response.ConsistentData, response.CompatibleData),
                _ => AddMethod(response.ValidName),
            };
            Result = new MethodImportResult { ResultObj = method, Result = response.MergeCond.ToImportResult() };
        }

        /// <summary>
        /// Compares the parameters of a stored method with those of an imported one: equal when they
        /// are the same, compatible when the imported method keeps every stored parameter unchanged
        /// and adds others, incompatible otherwise.
        /// </summary>
        private static MethodComparisonResult Compare(IEnumerable<MethodParameter> existingParameters,
            IEnumerable<IImportableMethodParameter> importedParameters)
        {
            // The dictionary is keyed by name, so two imported parameters with the same name make
            // ToDictionary throw an ArgumentException.
            var importedDic = importedParameters.ToDictionary(p => p.Name);
            // Example: stored A and B, imported A, B and C with A and B matching. No stored
            // parameter is missing or changed, so the check passes and C alone is new, giving a
            // compatible result. Importing only A fails here because B is missing.
            if (existingParameters.Any(e => !importedDic.TryGetValue(e.Name, out var imported) || !AreEqual(e, imported)))
            {
                return MethodComparisonResult.CreateIncompatibleResult();
            }

            var newParameters = importedParameters.Where(p => existingParameters.All(e => e.Name != p.Name)).ToList();
            return newParameters.Count == 0
                ? MethodComparisonResult.CreateEqualResult()
                : MethodComparisonResult.CreateCompatibleResult(newParameters);
        }

        private MethodMergeResponse Merge(Method existing)
        {
            // Only a method with a nonzero Id gets its parameters loaded. One with Id 0 is
            // compared using the parameters it already holds.
            if (existing.Id != 0)
            {
                Context.LoadMethodParameters(existing);
            }

            // When merging is not allowed the comparison is skipped and the method counts as
            // incompatible. It then gets a new name even if its parameters are identical.
            var comparison = Params.CanMerge
                ? Compare(existing.Parameters, Item.ParameterData)
                : MethodComparisonResult.CreateIncompatibleResult();
            return comparison.MergeCond switch
            {
                ImportMergeResult.Consistent => MethodMergeResponse.CreateEqualResponse(existing),
                ImportMergeResult.Compatible => MethodMergeResponse.CreateCompatibleResponse(existing, comparison.NewParameters),
                _ => MethodMergeResponse.CreateIncompatibleResponse(GetValidName(Context.Methods, Item.Name, m => m.Name)),
            };
        }

        /// <summary>
        /// Null and empty strings count as equal. Names are already matched by the caller, and
        /// positions are not compared, so a parameter that moved still counts as equal.
        /// </summary>
        private static bool AreEqual(MethodParameter existing, IImportableMethodParameter imported)
        {
            return existing.DataType == imported.DataType
                && existing.IsOptional == imported.IsOptional
                && (existing.DefaultValue ?? string.Empty) == (imported.DefaultValue ?? string.Empty)
                && (existing.MinValue ?? string.Empty) == (imported.MinValue ?? string.Empty)
                && (existing.MaxValue ?? string.Empty) == (imported.MaxValue ?? string.Empty);
        }

        private Method AddMethod(string name)
        {
            var method = AddParameters(new Method { Name = name }, Item.ParameterData);
            Context.Methods.Add(method);
            return method;
        }

        private static Method AddParameters(Method method, IEnumerable<IImportableMethodParameter> parameters)
        {
            // Parameters are added in order of their imported Position, which is copied as is, so
            // parameters appended to a stored method keep the positions they had in the imported
            // one.
            foreach (var parameter in parameters.OrderBy(p => p.Position))
            {
                method.Parameters.Add(new MethodParameter
                {
                    Method = method,
                    Name = parameter.Name,
                    DataType = parameter.DataType,
                    IsOptional = parameter.IsOptional,
                    DefaultValue = parameter.DefaultValue,
                    MinValue = parameter.MinValue,
                    MaxValue = parameter.MaxValue,
                    Position = parameter.Position,
                });
            }
            return method;
        }
    }
}
