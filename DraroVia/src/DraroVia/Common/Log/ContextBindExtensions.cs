/*
 * Chaining helpers that bind several named values onto a log message context in one call. Each
 * overload forwards every pair, in argument order, to the context's own single-pair Bind and then
 * returns the same context, so more binds or a Log call can follow. The fixed-size overloads take
 * all names first and then all values, pairing them by position. The tuple overload takes the
 * pairs directly. Because binding is delegated, a context that ignores binds, such as a disabled
 * one, ignores these as well.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using JetBrains.Annotations;

namespace DraroVia.Common.Log
{
    [DebuggerStepThrough]
    public static class ContextBindExtensions
    {
        /// <summary>
        /// Each tuple is forwarded as Item1 for the name and Item2 for the value, in array order,
        /// so Bind(("id", 7), ("user", u)) binds id and then user. A null array makes the foreach
        /// throw; an empty one binds nothing and just returns the context.
        /// </summary>
        public static ILogMessageContext Bind([NotNull] this ILogMessageContext context, [NotNull] params ValueTuple<string, object>[] args)
        {
            foreach (var arg in args)
                context.Bind(arg.Item1, arg.Item2);

            return context;
        }

        /// <summary>
        /// Names come before values: Bind("a", "b", 1, 2) binds a to 1 and b to 2, not a to b. A
        /// call with exactly two arguments goes to the context's instance Bind(name, value)
        /// instead, because instance methods win over extension methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext Bind([NotNull] this ILogMessageContext context, string name, string name2,
            object value, object value2)
        {
            // The return value of the instance Bind is discarded; the context reference that was
            // passed in is what gets returned.
            context.Bind(name, value);
            context.Bind(name2, value2);
            return context;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext Bind([NotNull] this ILogMessageContext context, string name, string name2, string name3,
            object value, object value2, object value3)
        {
            context.Bind(name, value);
            context.Bind(name2, value2);
            context.Bind(name3, value3);
            return context;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext Bind([NotNull] this ILogMessageContext context, string name, string name2, string name3, string name4,
            object value, object value2, object value3, object value4)
        {
            context.Bind(name, value);
            context.Bind(name2, value2);
            context.Bind(name3, value3);
            context.Bind(name4, value4);
            return context;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext Bind([NotNull] this ILogMessageContext context, string name, string name2, string name3, string name4, string name5,
            object value, object value2, object value3, object value4, object value5)
        {
            context.Bind(name, value);
            context.Bind(name2, value2);
            context.Bind(name3, value3);
            context.Bind(name4, value4);
            context.Bind(name5, value5);
            return context;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext Bind([NotNull] this ILogMessageContext context, string name, string name2, string name3, string name4, string name5,
            string name6, object value, object value2, object value3, object value4, object value5, object value6)
        {
            context.Bind(name, value);
            context.Bind(name2, value2);
            context.Bind(name3, value3);
            context.Bind(name4, value4);
            context.Bind(name5, value5);
            context.Bind(name6, value6);
            return context;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext Bind([NotNull] this ILogMessageContext context, string name, string name2, string name3, string name4, string name5,
            string name6, string name7, object value, object value2, object value3, object value4, object value5,
            object value6, object value7)
        {
            context.Bind(name, value);
            context.Bind(name2, value2);
            context.Bind(name3, value3);
            context.Bind(name4, value4);
            context.Bind(name5, value5);
            context.Bind(name6, value6);
            context.Bind(name7, value7);
            return context;
        }

        /// <summary>
        /// This eight-pair overload is the largest fixed form here; for more pairs, use the
        /// tuple-array overload, which takes any count.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILogMessageContext Bind([NotNull] this ILogMessageContext context, string name, string name2, string name3, string name4, string name5,
            string name6, string name7, string name8, object value, object value2, object value3, object value4, object value5,
            object value6, object value7, object value8)
        {
            context.Bind(name, value);
            context.Bind(name2, value2);
            context.Bind(name3, value3);
            context.Bind(name4, value4);
            context.Bind(name5, value5);
            context.Bind(name6, value6);
            context.Bind(name7, value7);
            context.Bind(name8, value8);
            return context;
        }
    }
}
