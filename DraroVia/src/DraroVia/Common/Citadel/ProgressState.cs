namespace DraroVia.Common.Citadel
{
    /// <summary>
    /// Stages of a long-running operation reported through progress.
    /// </summary>
    public enum ProgressState
    {
        /// <summary>
        /// Values run 0 to 9 in declaration order. Inserting a member shifts every later value
        /// wherever these are stored as numbers.
        /// </summary>
        NotStarted,
        Started,
        Preparing,
        Executing,
        Retention,
        Finalizing,
        Archiving,
        Finished,
        Canceled,
        Failed
    }
}
