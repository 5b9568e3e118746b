namespace GALMEZA.TestExecutive.Core.Interfaces
{
    /// <summary>
    /// Queries the WebXplorer server for the results of units under test.
    /// </summary>
    public interface IWebXplorerQueryHelper
    {
        /// <summary>
        /// Sets the address of the server to query.
        /// </summary>
        /// <param name="ip">The server address, with its port when it is not the default one.</param>
        void Initialize(string ip);

        /// <summary>
        /// Queries the last result of a unit.
        /// </summary>
        /// <param name="serialCode">The unit serial code.</param>
        /// <returns>True if the last result of the unit was PASSED, false otherwise.</returns>
        Task<bool> QueryLastResultUUTAsync(string serialCode);
    }
}
