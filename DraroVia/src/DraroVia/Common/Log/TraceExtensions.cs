/*
 * Fixed-text lifecycle messages for initialization and for method start, finish and failure, plus
 * trace-id binding. The ILogMessageContext forms send their text through the context's
 * Log(string). Properties already bound on the context are appended, and the message the context
 * was created with is replaced. The ILogger forms log straight through NLog at the level in their
 * name, without any bound properties. The method-name variants rely on CallerMemberName, so the
 * compiler fills in the caller's member name unless it is passed explicitly.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using NLog;
using DraroVia.Common.Log.Internal;

namespace DraroVia.Common.Log
{
    [DebuggerStepThrough]
    public static class TraceExtensions
    {
        #region TraceContext
        /// <summary>
        /// The started, finished and failed suffixes below begin with a space because they are
        /// appended to a method name.
        /// </summary>
        private const string InitializationStartedMessage = "Initialization started";
        private const string InitializationFinishedMessage = "Initialization finished";
        private const string InitializationFailedMessage = "Initialization failed";
        private const string StartedMessage = " started";
        private const string FinishedMessage = " finished";
        private const string FailedMessage = " failed";
        

        /// <summary>
        /// Logs at the level the context was created with; a null or disabled context does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext LogInitializationStarted(this ILogMessageContext context) => context.Log(InitializationStartedMessage);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext LogInitializationFinished(this ILogMessageContext context) => context.Log(InitializationFinishedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext LogInitializationFailed(this ILogMessageContext context) => context.Log(InitializationFailedMessage);
        #endregion


        #region TraceContext
        /// <summary>
        /// Called from a method named Save, this logs "Save started". An explicit methodName
        /// overrides the compiler's value, and an explicit null gives " started" with a leading
        /// space.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext LogMethodStarted(this ILogMessageContext context, [CallerMemberName] string methodName = null)
        {
            return context.Log(methodName + StartedMessage);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext LogMethodFinished(this ILogMessageContext context, [CallerMemberName] string methodName = null)
        {
            return context.Log(methodName + FinishedMessage);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext LogMethodFailed(this ILogMessageContext context, [CallerMemberName] string methodName = null)
        {
            return context.Log(methodName + FailedMessage);
        }
        #endregion    
        

        
#region TRACE
        /// <summary>
        /// These log through the ILogger directly rather than through a context, so no bound values
        /// are attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void TraceInitializationStarted(this ILogger context) => context.Log(LogLevel.Trace, InitializationStartedMessage);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DebugInitializationStarted(this ILogger context) => context.Log(LogLevel.Debug, InitializationStartedMessage);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InfoInitializationStarted(this ILogger context) => context.Log(LogLevel.Info, InitializationStartedMessage);
        

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void TraceInitializationFinished(this ILogger context) => context.Log(LogLevel.Trace, InitializationFinishedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DebugInitializationFinished(this ILogger context) => context.Log(LogLevel.Debug, InitializationFinishedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InfoInitializationFinished(this ILogger context) => context.Log(LogLevel.Info, InitializationFinishedMessage);


        /// <summary>
        /// exc defaults to null, which gives a plain message with no exception attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void TraceInitializationFailed(this ILogger context, Exception exc = null) => context.Log(LogLevel.Trace, exc, InitializationFailedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DebugInitializationFailed(this ILogger context, Exception exc = null) => context.Log(LogLevel.Debug, exc, InitializationFailedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InfoInitializationFailed(this ILogger context, Exception exc = null) => context.Log(LogLevel.Info, exc, InitializationFailedMessage);
        
        /// <summary>
        /// Error level exists only for the failure messages, not for the started or finished ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ErrorInitializationFailed(this ILogger context, Exception exc = null) => context.Log(LogLevel.Error, exc, InitializationFailedMessage);
#endregion
        

#region TRACE
        /// <summary>
        /// Same texts as the context forms, but at an explicit level and with no bound properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void TraceMethodStarted(this ILogger logger, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Trace, methodName + StartedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DebugMethodStarted(this ILogger logger, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Debug, methodName + StartedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InfoMethodStarted(this ILogger logger, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Info, methodName + StartedMessage);


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void TraceMethodFinished(this ILogger logger, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Trace, methodName + FinishedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DebugMethodFinished(this ILogger logger, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Debug, methodName + FinishedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InfoMethodFinished(this ILogger logger, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Info, methodName + FinishedMessage);


        /// <summary>
        /// exc comes before methodName, so an exception can be passed by position while the
        /// compiler still fills in the name; passing a string in that position does not compile.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void TraceMethodFailed(this ILogger logger, Exception exc = null, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Trace, exc, methodName + FailedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DebugMethodFailed(this ILogger logger, Exception exc = null, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Debug, exc, methodName + FailedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InfoMethodFailed(this ILogger logger, Exception exc = null, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Info, exc, methodName + FailedMessage);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ErrorMethodFailed(this ILogger logger, Exception exc = null, [CallerMemberName] string methodName = null) =>
            logger.Log(LogLevel.Error, exc, methodName + FailedMessage);
#endregion
        

#region WARN
        private const string WarnNotImplementedMessage = " not implemented or implemented in stub mode";

        /// <summary>
        /// Always logs at Warn level through NLog's Warn, with the caller's name in front of the
        /// fixed text.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void WarnStubImplementation(this ILogger logger, [CallerMemberName] string methodName = null)
        {
            logger.Warn(methodName + WarnNotImplementedMessage);
        }
#endregion


        /// <summary>
        /// Generates a new GUID string in its hyphenated 36-character form and binds it, so each
        /// call gives the logger a fresh id.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogger BindTraceId(this ILogger logger)
        {
            return BindTraceId(logger, Guid.NewGuid().ToString());
        }

        public static ILogger BindTraceId([NotNull] this ILogger logger, [NotNull] string id)
        {
            // Both checks run before the type test, so a null logger or a blank id throws an
            // argument exception rather than InvalidOperationException.
            if (logger == null) throw new ArgumentNullException(nameof (logger));
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException($"'{nameof (id)}' cannot be null or whitespace.", nameof (id));
            
            // Properties belongs to NLog's concrete Logger class, so any other ILogger
            // implementation is rejected.
            if (!(logger is Logger typedLogger))
                throw new InvalidOperationException("Cannot bind trace id.");
            
            // The indexer overwrites any earlier trace id on this same logger instance; the key
            // name comes from LogConstants.
            typedLogger.Properties[LogConstants.TraceIdKey] = id;

            // Returns the logger that was passed in, not a copy, so the change is visible to every
            // holder of this instance.
            return logger;
        }
    }
}
