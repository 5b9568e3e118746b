using System;

namespace GALMEZA.TestExecutive
{
    /// <summary>
    /// The start of the test executive: runs one command given on the command line.
    /// </summary>
    public static class Program
    {
        private const string Usage = "Usage: GALMEZA.TestExecutive <command> [arguments]";

        /// <summary>
        /// Runs the command named by the first argument and returns the exit code.
        /// </summary>
        public static int Main(string[] args)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }
}
