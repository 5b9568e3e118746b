/*
 * Pairs a script with the step to run next, starting from the script's root step found at
 * construction.
 */
using System;
using GALMEZA.TestExecutive.DB;
namespace GALMEZA.TestExecutive.Tests
{
    public class TestScriptPathDescriptor
    {
        public Step CurrentRunnableStep { get; private set; }
        public Script Script { get; }
        public TestScriptPathDescriptor(Script script)
        {
            // A null script or a script with no root step fails here, so CurrentRunnableStep is
            // never null once construction succeeds.
            if (script is null)
                throw new ArgumentNullException(nameof(script));
            Script = script;

            var rootStep = Script.GetRootStep(true, true);
            if (rootStep is null)
                throw new InvalidOperationException("Could not get root step");
            CurrentRunnableStep = rootStep;
        }
        public void GetNextStepToRun()
        {

        }
    }
}
