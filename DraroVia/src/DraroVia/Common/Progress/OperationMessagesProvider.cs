namespace DraroVia.Common.Progress
{
    /// <summary>
    /// Default messages of an operation that completes or fails without its own message.
    /// </summary>
    public class OperationMessagesProvider : IOperationMessagesProvider
    {
        /// <summary>
        /// Used when neither a message nor an exception text is given.
        /// </summary>
        public string GetFailedMessage() => "Operation failed";

        public string GetCompleteMessage() => "Operation completed";
    }
}
