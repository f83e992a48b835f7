/*
 * Entry points that turn an NLog ILogger into a log message context at a chosen level. Every
 * level-specific overload funnels into WithContext, which decides once, at creation, whether to
 * build a real LogMessageContext or return the shared do-nothing context. Callers then bind
 * properties and call Log on whatever comes back. Overloads without message text use a
 * placeholder, so a later Log() with no message still produces visible text. Overloads without
 * arguments share one empty array instead of passing a new one.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using NLog;

using System.Runtime.CompilerServices;

namespace DraroVia.Common.Log
{
    [DebuggerStepThrough]
    public static class ContextExtensions
    {
        /// <summary>
        /// Placeholder text used when a context is created without a message; it reaches the output
        /// only if Log() is later called without replacing the message.
        /// </summary>
        private const string NullMessage = "INTERNAL LOG ERROR: context message not set";
        private static readonly object[] EmptyObjArray = Array.Empty<object>();
        
        
        /// <summary>
        /// A null logger, or a level the logger has disabled, yields NullLogMessageContext.Default,
        /// so the bound values and the later Log call write nothing. Because the check happens
        /// here, enabling the level afterwards does not revive a context created while it was off.
        /// </summary>
        public static ILogMessageContext WithContext(this ILogger logger, LogLevel level, Exception exc, string message, [CanBeNull] params object[] args)
        { 
            return (logger == null || !logger.IsEnabled(level)) ? NullLogMessageContext.Default : new LogMessageContext(logger, level, exc, message, args);
        }

        #region TRACE
        /// <summary>
        /// Trace, Debug and Info each offer a parameterless form; Warn, Error and Fatal do not.
        /// Their contexts start from a caller-given message or, for ErrorContext(Exception), from
        /// the placeholder.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext TraceContext(this ILogger logger) => logger.WithContext(LogLevel.Trace, null, NullMessage, EmptyObjArray);

        /// <summary>
        /// With only a message, the compiler prefers this overload over the params one, so the
        /// shared empty array is what gets passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext TraceContext(this ILogger logger, string message) => logger.WithContext(LogLevel.Trace, null, message, EmptyObjArray);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext TraceContext(this ILogger logger, string message, params object[] args) => logger.WithContext(LogLevel.Trace, null, message, args);
        
        /// <summary>
        /// The exception is attached to the event alongside the message; a null exc behaves like
        /// the overloads without one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext TraceContext(this ILogger logger, Exception exc, string message, params object[] args) => logger.WithContext(LogLevel.Trace, exc, message, args);
        #endregion
        
        
        #region DEBUG
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext DebugContext(this ILogger logger) => logger.WithContext(LogLevel.Debug, null, NullMessage, EmptyObjArray);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext DebugContext(this ILogger logger, string message) => logger.WithContext(LogLevel.Debug, null, message, EmptyObjArray);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext DebugContext(this ILogger logger, string message, params object[] args) => logger.WithContext(LogLevel.Debug, null, message, args);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext DebugContext(this ILogger logger, Exception exc, string message, params object[] args) => logger.WithContext(LogLevel.Debug, exc, message, args);
        #endregion
        
        
        #region INFO
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext InfoContext(this ILogger logger) => logger.WithContext(LogLevel.Info, null, NullMessage, EmptyObjArray);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext InfoContext(this ILogger logger, string message) => logger.WithContext(LogLevel.Info, null, message, EmptyObjArray);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext InfoContext(this ILogger logger, string message, params object[] args) => logger.WithContext(LogLevel.Info, null, message, args);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext InfoContext(this ILogger logger, Exception exc, string message, params object[] args) => logger.WithContext(LogLevel.Info, exc, message, args);
        #endregion
        
        
        #region WARN
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext WarnContext(this ILogger logger, string message) => logger.WithContext(LogLevel.Warn, null, message, EmptyObjArray);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext WarnContext(this ILogger logger, string message, params object[] args) => logger.WithContext(LogLevel.Warn, null, message, args);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext WarnContext(this ILogger logger, Exception exc, string message, params object[] args) => logger.WithContext(LogLevel.Warn, exc, message, args);
        #endregion


        #region ERROR
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext ErrorContext(this ILogger logger, string message) => logger.WithContext(LogLevel.Error, null, message, EmptyObjArray);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext ErrorContext(this ILogger logger, string message, params object[] args) => logger.WithContext(LogLevel.Error, null, message, args);
        
        /// <summary>
        /// Exception-only form: the message stays the placeholder unless the returned context's
        /// Log(string) supplies one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext ErrorContext(this ILogger logger, Exception exc) => logger.WithContext(LogLevel.Error, exc, NullMessage, EmptyObjArray);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext ErrorContext(this ILogger logger, Exception exc, string message, params object[] args) => logger.WithContext(LogLevel.Error, exc, message, args);
        #endregion


        #region FATAL
        /// <summary>
        /// Like Warn, Fatal has no parameterless or exception-only overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext FatalContext(this ILogger logger, string message) => logger.WithContext(LogLevel.Fatal, null, message, EmptyObjArray);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext FatalContext(this ILogger logger, string message, params object[] args) => logger.WithContext(LogLevel.Fatal, null, message, args);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext FatalContext(this ILogger logger, Exception exc, string message, params object[] args) => logger.WithContext(LogLevel.Fatal, exc, message, args);
        #endregion
    }
}
