namespace GALMEZA.TestExecutive.Tests.Navigation
{
    /// <summary>
    /// Overrides of the navigation rules after a step attempt. A null value leaves the rule to decide; true forces
    /// the move when it is possible and false forbids it.
    /// </summary>
    public class StepNavigationConditions
    {
        /// <summary>
        /// Whether the step's first enabled child runs next, instead of its ChildrenExecuteCondition deciding.
        /// </summary>
        public bool? ExplicitMoveToFirstChildren { get; set; }

        /// <summary>
        /// Whether the step runs again, instead of RunUntilPassed, MaxAttempts and Timeout deciding.
        /// </summary>
        public bool? ExplicitStayOnCurrentStep { get; set; }

        /// <summary>
        /// Whether the next enabled sibling runs, instead of DiscardGroupOnFail deciding.
        /// </summary>
        public bool? ExplicitMoveToSibling { get; set; }

        /// <summary>
        /// Whether an ancestor runs again, instead of its own retry rules deciding.
        /// </summary>
        public bool? ExplicitMoveToAncestor { get; set; }

        /// <summary>
        /// Whether an ancestor's next enabled sibling runs, instead of the ancestor's DiscardGroupOnFail deciding.
        /// </summary>
        public bool? ExplicitMoveToAncestorSibling { get; set; }
    }
}
