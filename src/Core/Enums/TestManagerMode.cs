namespace GALMEZA.TestExecutive.Core.Enums
{
    /// <summary>
    /// How the nests of a station are run.
    /// </summary>
    public enum TestManagerMode
    {
        /// <summary>The nests run together, started at once.</summary>
        SynchronizedNests,
    }
}
