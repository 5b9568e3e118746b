using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests;
using GALMEZA.TestExecutive.Tests.Navigation;
using System;

namespace GALMEZA.TestExecutive.Interfaces.Tests
{
    /// <summary>
    /// Runner of test sequences
    /// </summary>
    public interface ITestSequenceRunner
    {
        /// <summary>
        /// The nest we are running
        /// </summary>
        int Nest { get; }

        /// <summary>
        /// The barcode we are running
        /// </summary>
        string Barcode { get; }

        /// <summary>
        /// The script we are going through
        /// </summary>
        Script ScriptToRun { get; }

        /// <summary>
        /// The date the run started
        /// </summary>
        public DateTime? StartTime { get; }

        /// <summary>
        /// The date the run ended
        /// </summary>
        public DateTime? EndTime { get; }

        /// <summary>
        /// The object to print test messages when test is running
        /// </summary>
        public ITestLogger TestLogger { get; }

        /// <summary>
        /// The catalog of methods
        /// </summary>
        TestMethodSetContainer TestMethodCatalog { get; }

        /// <summary>
        /// Positive if the run process passed, false otherwise. Null if no result is set.
        /// </summary>
        bool? Result { get; }

        /// <summary>
        /// An optional error message to know if an error happened during the run date time.
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Runs the sequence of tests from <see cref="ScriptToRun"/>. <see cref="Result"/> will determine if the process passed or not.
        /// </summary>
        void RunSequence();

        /// <summary>
        /// Generate a test run record with the information generated during <see cref="RunSequence"/>
        /// </summary>
        /// <returns>A new populated test run</returns>
        TestRun GenerateTestRun();
    }
}
