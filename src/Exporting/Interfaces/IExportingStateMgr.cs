namespace GALMEZA.TestExecutive.Exporting.Interfaces
{
    /// <summary>
    /// Tells an export loop whether it has to stop before the next item.
    /// </summary>
    public interface IExportingStateMgr
    {
        /// <summary>
        /// True when no further item may be exported.
        /// </summary>
        bool IsStopped();
    }
}
