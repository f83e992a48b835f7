/*
 * Port check that accepts 1 through 65535, so 0, negative numbers and 65536 all fail.
 */
using System.Net.Sockets;
using NLog;
using DraroVia.Common.Log;

namespace MetricsStore.Utils;

public static class NetHelper
{
    private static readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

    public static bool IsPortValidAndNotZero(int port) => port is >= 0 and <= 65535 and not 0;
}
