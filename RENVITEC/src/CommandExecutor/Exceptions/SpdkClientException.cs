/*
 * Exception for command-executor failures, built either from a message or by wrapping another
 * exception.
 */
using System;

namespace CommandExecutor.Exceptions
{
    /// <summary>
    /// Ошибка выполнения команды исполнителем.
    /// </summary>
    public class SpdkClientException : Exception
    {
        public SpdkClientException(string message) : base(message) { }

        public SpdkClientException(Exception inner) : base(inner?.Message, inner) { }
    }
}
