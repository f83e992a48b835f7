/*
 * Exposes the names of the ProgressState enum members as string constants, for code that needs a
 * state as text rather than as an enum value.
 */
using DraroVia.Common;
using DraroVia.Common.Command;
using DraroVia.Common.Configuration;
using DraroVia.Common.Citadel;

namespace DraroVia.Core.Command
{
    class ProgressReport
    {
        /// <summary>
        /// nameof yields the bare member name, so each constant equals its enum member's text (here
        /// "NotStarted") and follows a rename of that member at compile time.
        /// </summary>
        public const string ProgressStateNotStarted = nameof(ProgressState.NotStarted);
        public const string ProgressStateStarted = nameof(ProgressState.Started);
        public const string ProgressStatePreparing = nameof(ProgressState.Preparing);
        public const string ProgressStateExecuting = nameof(ProgressState.Executing);
        public const string ProgressStateRetention = nameof(ProgressState.Retention);
        public const string ProgressStateFinalizing = nameof(ProgressState.Finalizing);
        public const string ProgressStateArchiving = nameof(ProgressState.Archiving);
        public const string ProgressStateFinished = nameof(ProgressState.Finished);
        public const string ProgressStateCanceled = nameof(ProgressState.Canceled);
        public const string ProgressStateFailed = nameof(ProgressState.Failed);
    }
}
