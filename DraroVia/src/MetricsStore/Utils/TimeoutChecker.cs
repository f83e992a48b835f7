using System;
using System.Diagnostics;

namespace MetricsStore.Utils;

/// <summary>
/// Timeout checker. Not thread-safe. Not static.
/// </summary>
[DebuggerDisplay("(IsTimedOut: {" + nameof(IsTimedOut) + "}, Delay: {" + nameof(_delay) + "})")]
public sealed class TimeoutChecker
{
    private readonly TimeSpan _delay;

    /// <summary>
    /// Null - first check, if has end and not initialized then start timout counting.
    /// </summary>
    private long? _lastCheckTime;

    public TimeSpan Delay => _delay;
    public bool IsTimedOut { get; private set; }
    public bool IsReset => _lastCheckTime == null;

    public TimeoutChecker(TimeSpan delay)
    {
        _delay = delay;
    }

    public bool Check()
    {
        // The first Check only starts timing and always returns false. Timing starts here, not at
        // construction.
        if (_lastCheckTime == null)
        {
            _lastCheckTime = TimeHelper.GetCurrUnixTimeInSeconds();
            return false;
        }

        // Wall-clock seconds, so a clock change shifts the result.
        long currentTime = TimeHelper.GetCurrUnixTimeInSeconds();
        // Measured from the first check, since _lastCheckTime is not moved by later checks.
        double? passedSeconds = currentTime - _lastCheckTime;
        double neededSeconds = _delay.TotalSeconds;

        // Strict comparison at whole-second resolution. A 5 s delay reports a timeout only after 6
        // elapsed seconds, and a 0.5 s delay after 1.
        IsTimedOut = passedSeconds > neededSeconds;
        return IsTimedOut;
    }

    public void Reset()
    {
        // The next Check starts timing again.
        _lastCheckTime = null;
        IsTimedOut = false;
    }
}
