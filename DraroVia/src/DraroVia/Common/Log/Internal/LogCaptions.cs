/*
 * Builds header and footer text for log targets. Each has a caption line holding a date layout
 * renderer, centred in 90 dash characters. The header adds an environment report from
 * LogHeaderBuilder, closed by a dashed line. With evaluate false the date stays a layout renderer
 * for the target to render when it writes.
 */
using System;
using System.Text;
using NLog;
using NLog.Layouts;

namespace DraroVia.Common.Log.Internal
{
    internal static class LogCaptions
    {
        private const int CaptionWidth = 90;
        private const char DelimiterChar = '-';
        /// <summary>
        /// Round-trip format in local time.
        /// </summary>
        private const string DateLayoutRenderer = "${date:format=O:universalTime=False}";

        private const string LoggingStartedLayout = "Logging started on " + DateLayoutRenderer;
        private const string LoggingFinishedLayout = "Logging finished on " + DateLayoutRenderer;

        public static string GetHeader(bool evaluate)
        {
            var builder = new StringBuilder(4096);

            try
            {
                BuildLogHeader(builder);
            }
            catch (Exception exc)
            {
                // Just in case if LogHeaderBuilder failes.
                builder.Clear();
                BuildLogHeader(builder, exc);
            }

            string header = builder.ToString();
            // If the fallback path ran, this is the caption plus the exception's message and stack
            // trace instead of the environment report.
            return evaluate ? SimpleLayout.Evaluate(header) : header;
        }

        public static string GetFooter(bool evaluate)
        {
            string footer = GetCaption(LoggingFinishedLayout);
            return evaluate ? SimpleLayout.Evaluate(footer) : footer;
        }

        private static string GetCaption(string layout)
        {
            // The layout is evaluated only to measure its text; the raw layout is appended so the
            // date is rendered later. Example: 51 evaluated characters give (90 - 51) / 2 = 19
            // dashes before and 19 + 1 = 20 after, 90 in total.
            string text = SimpleLayout.Evaluate(layout);
            int delimiters1Length = (CaptionWidth - text.Length) / 2;
            int delimiters2Length = delimiters1Length + text.Length % 2;

            var sb = new StringBuilder(180);
            sb.Append(DelimiterChar, delimiters1Length);
            sb.Append(layout);
            sb.Append(DelimiterChar, delimiters2Length);
            return sb.ToString();
        }

        private static string GetDelimiter()
        {
            return new String(DelimiterChar, CaptionWidth);
        }

        private static void BuildLogHeader(StringBuilder sb)
        {
            string caption = GetCaption(LoggingStartedLayout);
            string delimiter = GetDelimiter();
            var headerBuilder = new LogHeaderBuilder();

            sb.AppendLine(caption);
            headerBuilder.Fill(sb, delimiter);
            sb.Append(delimiter);
        }

        private static void BuildLogHeader(StringBuilder sb, Exception exc)
        {
            string caption = GetCaption(LoggingStartedLayout);
            string delimiter = GetDelimiter();

            sb.AppendLine(caption);
            sb.Append("Message:").AppendLine(exc.Message);
            sb.AppendLine("StackTrace:").AppendLine(exc.StackTrace);
            sb.Append(delimiter);
        }
    }
}
