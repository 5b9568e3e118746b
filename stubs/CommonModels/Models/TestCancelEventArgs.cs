// Replaces the maker's GALMEZA.CommonModels.Models.TestCancelEventArgs: a cancel flag with its reason.
using System.ComponentModel;

namespace GALMEZA.CommonModels.Models
{
    /// <summary>
    /// Lets a test notification cancel a start and tell why.
    /// </summary>
    public class TestCancelEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Why the start was cancelled.
        /// </summary>
        public string Reason { get; private set; }

        /// <summary>
        /// Cancels the start for the given reason.
        /// </summary>
        public void SetCancel(string reason)
        {
            Cancel = true;
            Reason = reason;
        }
    }
}
