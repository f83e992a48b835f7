/*
 * Callback that receives a progress value as an unsigned integer.
 */
using System;

namespace DraroVia.Common.Progress
{
    public delegate void ReporterProgressHandler(uint value);
}
