using GALMEZA.Extensions;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Utilities;

namespace GALMEZA.TestExecutive.Tests.Navigation
{
    /// <summary>
    /// Flattens a script's enabled steps from a root into execution order and indexes first-child
    /// and next-sibling links for navigation. The maps are built once, so later changes to the
    /// steps are not seen.
    /// </summary>
    public class StepTreeMapper
    {
        #region Members

        /// <summary>
        /// First child dictionary.
        /// Key: step ID
        /// Value: step's first child
        /// </summary>
        private readonly IDictionary<int, Step> _firstChildDic;

        /// <summary>
        /// Next sibling dictionary.
        /// Key: a step ID
        /// Value: the corresponding next sibling step
        /// </summary>
        private readonly IDictionary<int, Step> _nextSiblingDic;

        /// <summary>
        /// The root followed by its enabled descendants in the order StepUtilities returns; indexes
        /// into this list are the global positions.
        /// </summary>
        private readonly IList<Step> _allScriptOrderedEnabledSteps;

        /// <summary>
        /// This dictionary maps a specific step to its global position in a script flow.
        /// Assume you have the following flow:
        /// 
        ///   A: Id = 1, Position = 0
        ///   B: Id = 2, Position = 1
        ///   C: Id = 3, Position = 2
        ///   D: Id = 4, Position = 1  <----- Subchild of A
        ///   
        /// Then this dictionary will contain as Key: Id and as Value: Global position
        ///   A: 0
        ///   B: 1
        ///   C: 2
        ///   D: 3
        /// </summary>
        public Dictionary<int, int> _scriptStepsGlobalPosDic;

        #endregion

        #region Properties

        public Script Script { get; }

        public int StepsCount => _allScriptOrderedEnabledSteps.Count;

        #endregion

        #region Constructor

        public StepTreeMapper(Script script, Step? explicitRootNode = null)
        {
            Script = script ?? throw new ArgumentNullException(nameof(script));
            // An explicit root lets a subtree be mapped; the script is then only used for the
            // ScriptId check in GetEnabledNodesBetween.
            var firstNode = explicitRootNode ?? script.GetRootStep();

            if (firstNode is null) throw new InvalidOperationException("Could not get root step.");
            if (!firstNode.IsEnabled) throw new InvalidOperationException("First node is disabled.");

            _firstChildDic = new Dictionary<int, Step>();   // Parent id -> first child
            _nextSiblingDic = new Dictionary<int, Step>();   // Sibling id -> next sibling

            // The ordered list must be built first; the position map and the link maps are both
            // derived from it.
            _allScriptOrderedEnabledSteps = GetAllEnabledOrderedSteps(firstNode);
            _scriptStepsGlobalPosDic = GetScriptGlobalPositionDictionary(_allScriptOrderedEnabledSteps);
            LoadNodeConnectionStructures(_allScriptOrderedEnabledSteps);
        }

        #endregion

        #region Public Methods

        private static Dictionary<int, int> GetScriptGlobalPositionDictionary(IEnumerable<Step> orderedScriptEnabledSteps)
        {
            if (orderedScriptEnabledSteps is null) throw new ArgumentNullException(nameof(orderedScriptEnabledSteps));

            // Dictionary.Add throws if a step Id appears twice, so each Id must occur once in the
            // flattened list.
            int i = 0;
            Dictionary<int, int> dictionary = new();
            foreach (Step orderedEnumeratedStep in orderedScriptEnabledSteps)
                dictionary.Add(orderedEnumeratedStep.Id, i++);
            return dictionary;
        }

        /// <summary>
        /// Retrieves the first enabled child of a given parent step.
        /// Child order and the decision of which child is the "first" are determined
        /// during the tree traversal in the constructor, based on the configured ordering.
        /// </summary>
        /// <param name="parent">
        /// The parent step whose first enabled child is being requested.
        /// </param>
        /// <param name="firstChild">
        /// When this method returns, contains the first enabled child of <paramref name="parent"/>, if one exists;
        /// otherwise, <c>null</c>.
        /// </param>
        /// <returns>
        /// <c>true</c> if an enabled child was found and returned; otherwise, <c>false</c>.
        /// </returns>
        public bool TryGetFirstEnabledChild(Step parent, out Step firstChild)
        {
            if (parent is null) throw new ArgumentNullException(nameof(parent));

            // Only the root and its enabled descendants are keys, so a disabled or unmapped step
            // returns false.
            return _firstChildDic.TryGetValue(parent.Id, out firstChild);
        }

        /// <summary>
        /// Retrieves the next enabled sibling of a given step, if one exists.
        /// The sibling relationship and execution order are derived from the
        /// connections and traversal order established during the constructor.
        /// </summary>
        /// <param name="previousSibling">
        /// The step whose next enabled sibling is being requested.
        /// </param>
        /// <param name="nextSibling">
        /// When this method returns, contains the next enabled sibling of <paramref name="previousSibling"/>,
        /// if one exists; otherwise, <c>null</c>.
        /// </param>
        /// <returns>
        /// <c>true</c> if an enabled next sibling was found and returned; otherwise, <c>false</c>.
        /// </returns>
        public bool TryGetNextEnabledSibling(Step previousSibling, out Step nextSibling)
        {
            if (previousSibling is null) throw new ArgumentNullException(nameof(previousSibling));

            return _nextSiblingDic.TryGetValue(previousSibling.Id, out nextSibling);
        }

        public int GetStepGlobalPosition(Step step)
        {
            if (step is null) throw new ArgumentNullException(nameof(step));

            // Steps outside this mapper's flattened list, such as disabled ones, throw instead of
            // returning a position.
            if (!_scriptStepsGlobalPosDic.TryGetValue(step.Id, out var position))
                throw new ArgumentException($"Could not find any step with id '{step.Id}' in position dictionary.");

            return position;
        }

        /// <summary>
        /// Returns all the enabled steps between the specified steps
        /// Steps order is not considered (stepOne's position may be higher than stepTwo's) 
        /// </summary>
        /// <param name="includeCorners">Wheter input steps should be included or not</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public IEnumerable<Step> GetEnabledNodesBetween(Step stepOne, Step stepTwo, bool includeCorners = true)
        {
            if (stepOne is null) throw new ArgumentNullException(nameof(stepOne));
            if (!stepOne.ScriptId.Equals(Script.Id))
                throw new ArgumentException(
                    $"Cannot apply step move. Step with name '{stepOne.Name}' has a different script id ({stepOne.ScriptId}) than the currently runnable one ({Script.Id}).");

            if (stepTwo is null) throw new ArgumentNullException(nameof(stepTwo));
            if (!stepTwo.ScriptId.Equals(Script.Id))
                throw new ArgumentException(
                    $"Cannot apply step move. Step with name '{stepTwo.Name}' has a different script id ({stepTwo.ScriptId}) than the currently runnable one ({Script.Id}).");

            // Identical steps return an empty range even when includeCorners is true.
            if (stepOne.Id.Equals(stepTwo.Id)) return [];

            var stepOnePosition = GetStepGlobalPosition(stepOne);
            var stepTwoPosition = GetStepGlobalPosition(stepTwo);

            if (stepOnePosition.Equals(stepTwoPosition))
                throw new InvalidOperationException("Steps have different id values but the same global position.");

            // Sorts the two positions so argument order does not matter. With positions 5 and 2,
            // includeCorners gives items 2 to 5 (4 steps), otherwise items 3 and 4 (2 steps).
            var firstPosition = stepOnePosition > stepTwoPosition ? stepTwoPosition : stepOnePosition; // first is the smallest
            var lastPosition = stepOnePosition > stepTwoPosition ? stepOnePosition : stepTwoPosition; // last is the largest

            // The result is a lazy Skip/Take over the stored list and is evaluated when
            // enumerated.
            return (includeCorners) ?
                _allScriptOrderedEnabledSteps
                .Skip(firstPosition).Take(lastPosition - firstPosition + 1) :
                _allScriptOrderedEnabledSteps
                .Skip(firstPosition + 1).Take(lastPosition - firstPosition - 1);
        }

        #endregion

        #region Private Method

        private void LoadNodeConnectionStructures(IEnumerable<Step> allScriptEnabledSteps)
        {
            if (allScriptEnabledSteps is null) throw new ArgumentNullException(nameof(allScriptEnabledSteps));

            // The query runs during the loop below. Only parents that are themselves in the
            // enabled flat list are linked, and their children are sorted by Position there.
            var enabledChildGroups = allScriptEnabledSteps
               .Where(s => s.HasEnabledChildren) // Take step that has at least 1 enabled children
               .Select(s => s.Children
                   .Where(c => c.IsEnabled).OrderBy(d => d.Position)); // Enabled Steps are ordered

            _firstChildDic.Clear();
            _nextSiblingDic.Clear();

            foreach (var orderedEnabledChildren in enabledChildGroups)
            {
                // connect first tree node with its parent
                var firstStep = orderedEnabledChildren.First();
                // The parent is taken from the first child's Parent and is assumed to be the step
                // whose children were selected.
                var parent = firstStep.Parent!;

                // Add throws on a repeated parent or sibling Id, so a step that appears twice
                // breaks construction.
                _firstChildDic.Add(parent.Id, firstStep);

                var previousSiblingStep = firstStep;

                // Chains each enabled child to the next, so disabled steps between them are
                // skipped. For children at positions 0, 2 and 3, 0 links to 2 and 2 links to 3;
                // the last has no entry.
                foreach (var nextSiblingStep in orderedEnabledChildren.Skip(1))
                {
                    _nextSiblingDic.Add(previousSiblingStep.Id, nextSiblingStep);
                    previousSiblingStep = nextSiblingStep;
                }
            }
        }

        private static List<Step> GetAllEnabledOrderedSteps(Step firstNode)
        {
            // The root sits at index 0, so its global position is always 0.
            List<Step> steps = [firstNode];
            steps.AddRange(StepUtilities.GetOrderedFlattenedEnableDescendants(firstNode));
            return steps;
        }

        #endregion
    }
}
