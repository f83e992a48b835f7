namespace DraroVia.Common.Log
{

    /// <summary>
    /// Builds one log entry step by step. Every member returns ILogMessageContext, so Bind calls
    /// can be chained and finished with Log.
    /// </summary>
    public interface ILogMessageContext
    {
        /// <summary>
        /// Gets a value indicating whether the logging instance is enabled.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Binds a property to the current logging context. The properties will be included in the log message rendering if matching
        /// <c>${message}</c> token is used during NLog configuration.
        /// </summary>
        ILogMessageContext Bind(string name, object value);

        /// <summary>
        /// Binds a sensitive property to the current logging context. The properties will be included in the log message rendering if matching
        /// <c>${message}</c> token is used during NLog configuration.
        /// <para>Sensitive data will be hidden if <c>ShowSensitiveData</c> is set to <c>false</c>.</para>
        /// </summary>
        ILogMessageContext BindSensitive(string name, string value);

        /// <summary>
        /// Binds a value as JSON object with name as type name.
        /// <para>Recommended to support message shortening and other logging middleware for better stability and system performance.</para>
        /// </summary>
        ILogMessageContext BindAsJson(object value);

        /// <summary>
        /// Binds a value as JSON object.
        /// <para>Recommended to support message shortening and other logging middleware for better stability and system performance.</para>
        /// </summary>
        ILogMessageContext BindAsJson(string name, object value);

        /// <summary>
        /// Marks the context as ready to log. The message will be included in logger.
        /// </summary>
        ILogMessageContext Log();

        /// <summary>
        /// Marks the context as ready to log with a provided message.
        /// </summary>
        ILogMessageContext Log(string message);
    }
}
