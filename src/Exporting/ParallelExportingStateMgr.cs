/*
 * Reports stop requests for exports run inside a Parallel loop, combining a cancellation token
 * with the loop's own state.
 */
using GALMEZA.TestExecutive.Exporting.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace GALMEZA.TestExecutive.Exporting
{
    public class ParallelExportingStateMgr : IExportingStateMgr
    {
        #region Properties
        public CancellationToken Token { get; }
        public ParallelLoopState LoopState { get; }
        #endregion


        #region Constructors
        public ParallelExportingStateMgr(ParallelLoopState loopState, CancellationToken token)
        {
            Token = token;
            LoopState = loopState;
        }
        #endregion


        #region Utilities
        public bool IsStopped()
        {
            // True once the token is cancelled or any iteration has called Stop on the loop, so
            // workers can quit early in either case.
            return Token.IsCancellationRequested || LoopState.IsStopped;
        }
        #endregion
    }
}
