// Stand-in for the CLAP command-line parser (not served as a package). Only what the IO helper
// programs call: Parser.Run<T>, verbs (one may be the default), the [Empty]/[Help] method, and
// parameters given as -name=value or -alias=value with [Required] and [DefaultValue].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CLAP
{
    /// <summary>
    /// This stub keeps only IsDefault, and verbs are matched below by method name alone; CLAP's
    /// Verb attribute also takes aliases and a description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class VerbAttribute : Attribute
    {
        public bool IsDefault { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class EmptyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class HelpAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class AliasesAttribute : Attribute
    {
        public string[] Aliases { get; }
        public AliasesAttribute(string aliases) { Aliases = aliases.Split(','); }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class RequiredAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class DefaultValueAttribute : Attribute
    {
        public object Value { get; }
        public DefaultValueAttribute(object value) { Value = value; }
    }

    /// <summary>
    /// This stub throws this one type, with a message, for every parse error, while CLAP raises a
    /// separate exception type for each kind of error.
    /// </summary>
    public class CommandLineParserException : Exception
    {
        public CommandLineParserException(string message) : base(message) { }
    }

    public static class Parser
    {
        const BindingFlags Flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Run<T>(string[] args)
        {
            var methods = typeof(T).GetMethods(Flags);
            var verbs = methods.Where(m => m.GetCustomAttribute<VerbAttribute>() != null).ToList();

            if (args.Length == 0)
            {
                var empty = methods.FirstOrDefault(m => m.GetCustomAttribute<EmptyAttribute>() != null);
                if (empty == null) throw new CommandLineParserException("No verb given");
                return Invoke(empty, empty.GetParameters().Length == 1 ? new object[] { HelpText(verbs) } : []);
            }

            MethodInfo verb;
            var rest = args;
            if (!args[0].StartsWith("-") && !args[0].StartsWith("/"))
            {
                verb = verbs.FirstOrDefault(m => m.Name.Equals(args[0], StringComparison.OrdinalIgnoreCase))
                    ?? throw new CommandLineParserException($"Verb '{args[0]}' was not found");
                rest = args.Skip(1).ToArray();
            }
            else
            {
                verb = verbs.FirstOrDefault(m => m.GetCustomAttribute<VerbAttribute>()!.IsDefault)
                    ?? throw new CommandLineParserException("No verb given and no default verb");
            }

            var given = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in rest)
            {
                var text = arg.TrimStart('-', '/');
                var split = text.IndexOfAny(['=', ':']);
                given[split < 0 ? text : text[..split]] = split < 0 ? "true" : text[(split + 1)..];
            }

            var values = new List<object?>();
            foreach (var parameter in verb.GetParameters())
            {
                var names = new List<string> { parameter.Name! };
                names.AddRange(parameter.GetCustomAttribute<AliasesAttribute>()?.Aliases ?? []);
                var name = names.FirstOrDefault(given.ContainsKey);
                if (name != null)
                {
                    values.Add(Convert(given[name], parameter));
                    given.Remove(name);
                }
                else if (parameter.GetCustomAttribute<RequiredAttribute>() != null)
                    throw new CommandLineParserException($"Missing argument for required parameter '{parameter.Name}'");
                else if (parameter.GetCustomAttribute<DefaultValueAttribute>() is { } fallback)
                    values.Add(Convert(fallback.Value, parameter));
                else
                    values.Add(parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null);
            }
            if (given.Count > 0)
                throw new CommandLineParserException($"Unknown parameter '{given.Keys.First()}'");
            return Invoke(verb, values.ToArray());
        }

        static object? Convert(object value, ParameterInfo parameter)
        {
            try
            {
                return System.Convert.ChangeType(value, parameter.ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw new CommandLineParserException($"'{value}' is not a valid value for '{parameter.Name}'");
            }
        }

        static object Invoke(MethodInfo method, object?[] values)
        {
            try
            {
                return method.Invoke(null, values)!;
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }

        static string HelpText(IEnumerable<MethodInfo> verbs)
        {
            var help = new StringBuilder();
            foreach (var verb in verbs)
            {
                help.Append(verb.Name.ToLowerInvariant());
                foreach (var parameter in verb.GetParameters())
                {
                    var alias = parameter.GetCustomAttribute<AliasesAttribute>()?.Aliases.FirstOrDefault() ?? parameter.Name;
                    help.Append($" -{alias}=<{parameter.Name}>");
                }
                help.AppendLine();
            }
            return help.ToString().TrimEnd();
        }
    }
}
