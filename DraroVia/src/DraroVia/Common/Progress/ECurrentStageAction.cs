/*
 * Tells StartNextOperation what to do with the current stage; the default, zero, completes the
 * stage unless it failed.
 */
using System;

namespace DraroVia.Common.Progress
{
    public enum ECurrentStageAction
    {
        CompleteIfNotFailed = 0,
        NoAction = 1,
        Skip = 2
    }
}
