    /*
     * A file trace listener that puts the current UTC time, in the invariant "u" pattern
     * (yyyy-MM-dd HH:mm:ssZ), and " | " before every Write and WriteLine message.
     */
    using System;
using System.Diagnostics;
using System.Globalization;

namespace MiveRel.MetricsStore.Performance.Client.Utils;

internal class FileTraceListener : TextWriterTraceListener
{
    public FileTraceListener(string fileName, string name)
        : base(fileName, name)
    { }

    public override void Write(string message)
    {
        // Each Write call adds its own stamp, so a line built from several Write calls gets
        // several stamps.
        var timeStamp = DateTime.UtcNow.ToString(@"u", DateTimeFormatInfo.InvariantInfo);
        base.Write(timeStamp + " | " + message);
    }

    public override void WriteLine(string message)
    {
        var timeStamp = DateTime.UtcNow.ToString(@"u", DateTimeFormatInfo.InvariantInfo);
        base.WriteLine(timeStamp + " | " + message);
    }
}
