/*
 * The arguments this process was started with (without the program path), each as key=value split
 * at the first '=' (a base64 value may end in '='); an argument without '=' is a flag with the
 * value "". Keys compare without regard to case.
 */
using GarmeVan.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GarmeVan.Core
{
    public class CommandLine : ICommandLine
    {
        private readonly Dictionary<string, string> arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLine()
        {
            foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
            {
                var separator = arg.IndexOf('=');
                if (separator < 0)
                {
                    arguments[arg] = "";
                }
                else
                {
                    arguments[arg.Substring(0, separator)] = arg.Substring(separator + 1);
                }
            }
        }

        /// <summary>A new copy on every call; the caller may change it.</summary>
        public Dictionary<string, string> GetArguments()
        {
            return new Dictionary<string, string>(arguments, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>default(T) when absent; a bare flag reads as true for bool.</summary>
        public T GetArgument<T>(string name)
        {
            if (!arguments.TryGetValue(name, out var value))
            {
                return default(T);
            }
            if (typeof(T) == typeof(bool) && value == "")
            {
                return (T)(object)true;
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
