/*
 * Its only member, Auto, is -1, which lies outside the uint range used for progress values.
 */
using System;

namespace DraroVia.Common.Progress
{
    public enum EProgressPercentageMode
    {
        Auto = -1
    }
}
