/*
 * Stop check for exports run on a single thread, where cancellation of the supplied token is the
 * only signal.
 */
using GALMEZA.TestExecutive.Exporting.Interfaces;
using System.Threading;

namespace GALMEZA.TestExecutive.Exporting
{
    public class SyncExportingStateMgr : IExportingStateMgr
    {
        #region Properties
        public CancellationToken Token { get; }
        #endregion


        #region Constructors
        public SyncExportingStateMgr(CancellationToken token)
        {
            Token = token;
        }
        #endregion


        #region Utilities
        public bool IsStopped()
        {
            // Unlike the parallel manager there is no loop state here, so the token alone decides.
            return Token.IsCancellationRequested;
        }
        #endregion
    }
}
