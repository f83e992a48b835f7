/*
 * Turns an argument array into a case-insensitive map from option name to value in one pass. A
 * repeated option overwrites the earlier value, and a null array gives an empty map.
 */
using System;
using System.Collections.Generic;

namespace DraroVia.Utils
{
    public static class CommandLineParser
    {
        /// <summary>
        /// Parses "--name=value", "--name:value", "--name value" ("-" works as "--") and flags ("--name" gives "true").
        /// Arguments that are not options and not option values are skipped.
        /// </summary>
        public static Dictionary<string, string> Parse(string[] args)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < (args?.Length ?? 0); i++)
            {
                if (!IsOption(args[i]))
                {
                    continue;
                }

                // All leading dashes are removed, so "---x" is stored as "x".
                var name = args[i].TrimStart('-');
                string value = "true";
                // The first '=' or ':' splits the option: "--port=80" and "--port:80" both give
                // port = "80".
                int sep = name.IndexOfAny(new[] { '=', ':' });
                if (sep >= 0)
                {
                    value = name.Substring(sep + 1);
                    name = name.Substring(0, sep);
                }
                else if (i + 1 < args.Length && !IsOption(args[i + 1]))
                {
                    // Consumes the next argument as the value, so "--port 80" also gives port =
                    // "80" and "80" is not looked at again.
                    value = args[++i];
                }

                result[name] = value;
            }

            return result;
        }

        private static bool IsOption(string arg)
        {
            // A dash followed by a digit is a value, not an option: "--offset -5" gives offset =
            // "-5". A lone "-" is not an option either.
            return arg != null && arg.Length > 1 && arg[0] == '-' && !char.IsDigit(arg[1]);
        }
    }
}
