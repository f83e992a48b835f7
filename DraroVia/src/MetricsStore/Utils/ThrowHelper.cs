using System;
using NLog;

namespace MetricsStore.Utils;

/// <summary>
/// A helper class for throwing a controlled exception,
/// if somebody wants to provide a transformation before the exception is thrown or if it's necessary
/// to throw an exception with specific message.
/// </summary>
public static class ThrowHelper
{
    /// <summary>
    /// Provides a guard clause against invalid String parameter
    /// </summary>
    /// <param name="value">The String value to test.</param>
    /// <param name="paramName">The name of the String parameter validated; it will appear in the ArgumentException message.</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public static void ThrowIfStrIsNullOrEmpty(string value, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(value))] string paramName = null)
    {
        // Null throws ArgumentNullException and "" throws ArgumentException. Whitespace-only
        // strings pass.
        ArgumentNullException.ThrowIfNull(value, paramName);

        if (value.Length == 0)
        {
            // Both arguments are strings, so this binds to the private (string, string) overload.
            // The message becomes "'name' is empty.".
            ThrowArgException($"'{paramName}' is empty.", paramName);
        }
    }

    #region ThrowArgException()

    /// <summary>
    /// A utility method to throw an ArgumentException with the provided message and data.
    /// </summary>
    /// <param name="message">The message to be included in the ArgumentException.</param>
    /// <param name="paramName">The name of the parameter that caused the exception.</param>
    /// <exception cref="ArgumentException">Exception thrown when the provided data is invalid.</exception>
    [System.Diagnostics.CodeAnalysis.DoesNotReturn]
    public static void ThrowArgException(string message, object paramValue = null,
        [System.Runtime.CompilerServices.CallerArgumentExpression("paramValue")] string paramName = null)
    {
        // Binds to the private (string, string) overload, not back to this method. For example,
        // ThrowArgException("must be positive", count) throws with ParamName "count" and message
        // "'count' must be positive".
        ThrowArgException("'" + paramName + "' " + message, paramName);
    }

    /// <summary>
    /// A utility method to throw an <see cref="ArgumentOutOfRangeException"/>
    /// with the provided message and parameter name and value for throwing a controlled exception.
    /// </summary>
    /// <param name="message">The message to be included in the ArgumentOutOfRangeException.</param>
    /// <param name="paramName">The name of the parameter that caused the exception.</param>
    /// <exception cref="ArgumentOutOfRangeException">Exception thrown when the provided data is invalid.</exception>
    [System.Diagnostics.CodeAnalysis.DoesNotReturn]
    public static void ThrowArgOutOfRangeException(string message, object paramValue = null,
        [System.Runtime.CompilerServices.CallerArgumentExpression("paramValue")] string paramName = null)
    {
        // The third argument is an object, so only the private overload fits; this is not
        // recursion. The message starts with the quoted parameter name, as in "'index' must be
        // below 10".
        ThrowArgOutOfRangeException("'" + paramName + "' " + message, paramName, paramValue);
    }

    #endregion

    #region Private stuff

    /// <summary>
    /// Utility method for throwing ArgumentException.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="paramName">The paramter name.</param>
    /// <exception cref="ArgumentException">Exception thrown when the provided data is invalid.</exception>
    [System.Diagnostics.CodeAnalysis.DoesNotReturn]
    private static void ThrowArgException(string message, string paramName)
    {
        throw new ArgumentException(message, paramName);
    }

    /// <summary>
    /// Utility method for throwing ArgumentOutOfRangeException.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="paramName">The parameter name.</param>
    /// <param name="value">The value.</param>
    /// <exception cref="ArgumentOutOfRangeException">Exception thrown when the provided data is invalid.</exception>
    [System.Diagnostics.CodeAnalysis.DoesNotReturn]
    private static void ThrowArgOutOfRangeException(string message, string paramName, object value)
    {
        // ArgumentOutOfRangeException takes its arguments as name, value, message, an order that
        // differs from this method's parameters.
        throw new ArgumentOutOfRangeException(paramName, value, message);
    }

    #endregion

}
