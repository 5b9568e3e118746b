// Replaces the maker's GALMEZA.CommonModels.Interfaces.Tests.ITestNotification: the handler a station calls
// before and after the runs of its nests.
using GALMEZA.CommonModels.Models;

namespace GALMEZA.CommonModels.Interfaces.Tests
{
    /// <summary>
    /// Handles the start and end of the runs of a station's nests.
    /// </summary>
    public interface ITestNotification
    {
        /// <summary>
        /// Called before all nests start; setting the cancel stops the start.
        /// </summary>
        Task OnAllNestsStarting(TestCancelEventArgs cancelEvent);

        /// <summary>
        /// Called before a nest starts; setting the cancel stops that start.
        /// </summary>
        Task OnNestStarting(int nest, TestCancelEventArgs cancelEvent);

        /// <summary>
        /// Called when all nests finished.
        /// </summary>
        Task OnAllNestsFinished(bool globalResult);

        /// <summary>
        /// Called when a nest finished.
        /// </summary>
        Task OnNestFinished(int nest, bool result);
    }
}
