namespace DorneDex.Data.Common.Meta;

using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Defines information about console application's options.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class CliParameterAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CliParameterAttribute"/> class.
    /// </summary>
    /// <param name="parameterName">Console application option name, default option key-value delimiter is a '='.</param>
    public CliParameterAttribute(string parameterName)
    {
        this.ParameterName = parameterName ?? throw new ArgumentNullException(nameof(parameterName));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CliParameterAttribute"/> class.
    /// </summary>
    /// <param name="parameterName">Console application option name, default option key-value delimiter is a '='.</param>
    /// <param name="shortParameterName">Console application option name, default option key-value delimiter is a '='.</param>
    public CliParameterAttribute(string parameterName, string shortParameterName)
        : this(parameterName)
    {
        this.ShortParameterName = shortParameterName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CliParameterAttribute"/> class.
    /// </summary>
    /// <param name="parameterName">Console application option name, default option key-value delimiter is a '='.</param>
    /// <param name="shortParameterName">Console application option name, default option key-value delimiter is a '='.</param>
    /// <param name="alternateParameterName">Console application option name, default option key-value delimiter is a '='.</param>
    public CliParameterAttribute(string parameterName, string shortParameterName, string alternateParameterName)
        : this(parameterName, shortParameterName)
    {
        this.AlternateParameterName = alternateParameterName;
    }

    /// <summary>
    /// Default key-value delimiter, actual only if the property <seealso cref="HasValue"/> is true.
    /// </summary>
    public const string DefaultKeyValueDelimiter = "=";

    /// <summary>
    /// <![CDATA[
    /// Gets console application option name, searches like
    /// passingParameterName= || passingParameterName:
    /// ]]>
    /// </summary>
    public string ParameterName { get; }

    /// <summary>
    /// Gets console application option name.
    /// Console application option name, default option key-value delimiter is a '='.
    /// </summary>
    public string AlternateParameterName { get; }

    /// <summary>
    /// Gets a console application parameter (option) name.
    /// <![CDATA[
    /// Gets console application option name, searches like
    /// passingParameterName= || passingParameterName:
    /// ]]>
    /// </summary>
    public string ShortParameterName { get; }

    /// <summary>
    /// Indicates console application parameters (option) has a input value, example report:on
    /// </summary>
    public bool HasValue { get; set; }

    /// <summary>
    /// Console application parameters (option) key-value delimiter, default value is
    /// <![CDATA[
    /// "="
    ///  ]]>
    /// </summary>
    public string KeyValueDelimiter { get; set; }

    /// <summary>
    /// Retrieve console application parameters (option) key-value delimiter, example reports=on
    /// </summary>
    /// <returns></returns>
    private string GetDelimiter()
    {
        return this.KeyValueDelimiter ?? DefaultKeyValueDelimiter;
    }

    /// <summary>
    /// Gets or sets a parameter (option) input default value.
    /// <![CDATA[
    /// <code>
    ///   [Option("report", DefaultValue = "on")]
    /// </code>
    /// ]]>
    /// </summary>
    public object DefaultValue { get; set; }

    /// <summary>
    /// Applies console passingParameterName to an existing string.
    /// </summary>
    /// <param name="value">default console application input string</param>
    /// <param name="options">options instance</param>
    /// <param name="stringComparison">example stringComparison:Ordinal</param>
    /// <param name="excludeParam"></param>
    /// <returns></returns>
    public static string ApplyAttribytes(string value, object options, StringComparison stringComparison = StringComparison.CurrentCulture, string[] excludeParam = null)
    {
        // The input string is copied as the base so options already typed by the caller stay first
        // and only missing ones are appended after them.
        var builder = new StringBuilder(value);
        // The input is split with the Windows shell rules so quoted arguments containing spaces
        // count as one argument when checking what is already present.
        var arguments = CommandLineToArgs(value);

        foreach (var prop in options.GetType().GetProperties()
            .Where(x => Attribute.IsDefined(x, typeof(CliParameterAttribute))))
        {
            var cliParameterAttribute = Attribute.GetCustomAttribute(prop, typeof(CliParameterAttribute)) as CliParameterAttribute;

            var propValue = prop.GetValue(options);

            // A property is skipped when it equals its DefaultValue or when any name form of it
            // already appears in the input, so explicit input always wins and nothing is emitted
            // twice.
            if (!Equals(propValue, cliParameterAttribute.DefaultValue)
                && !arguments.Any(x => AttributeEquals(x, cliParameterAttribute, stringComparison)))
            {
                // A null exclusion list excludes nothing; the match is against the long
                // ParameterName only, not the short or alternate name.
                if (excludeParam != null ? excludeParam.All(s => s != cliParameterAttribute.ParameterName) : true)
                {
                    if (cliParameterAttribute.HasValue)
                    {
                        // Nullable properties are unwrapped so a nullable enum is still converted
                        // through its StringValue.
                        var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                        if (propValue != null)
                        {
                            if (type.IsEnum)
                            {
                                // An enum field without a StringValueAttribute yields null here,
                                // so the enum member name is used instead.
                                propValue = StringValueAttribute.GetStringValue(propValue as Enum) ?? propValue.ToString();
                            }

                            if (builder.Length > 0)
                            {
                                builder.Append(" ");
                            }
                            var output = propValue as string ?? propValue.ToString();
                            // Values with spaces or quotes are wrapped in quotes. Each quote gets
                            // a backslash and any backslashes before it are doubled, and trailing
                            // backslashes are doubled so they do not escape the closing quote. For
                            // example, a\"b becomes "a\\\"b" and C:\dir x\ becomes "C:\dir x\\".
                            if (output.Contains(" ") || output.Contains("\""))
                                output = $"\"{Regex.Replace(Regex.Replace(output, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1")}\"";

                            builder.AppendFormat(
                                "{0}{1}{2}",
                                cliParameterAttribute.ParameterName,
                                cliParameterAttribute.GetDelimiter(),
                                output);
                        }
                    }
                    else
                    {
                        if (propValue != null)
                        {
                            // Flag options only accept bool values; any non-bool value turns into
                            // null here and the flag is left out, as is false.
                            var value1 = propValue as bool?;
                            if (value1.GetValueOrDefault())
                            {
                                if (builder.Length > 0)
                                {
                                    builder.Append(" ");
                                }

                                builder.Append(cliParameterAttribute.ParameterName);
                            }
                        }
                    }
                }
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Valued options match by prefix, because the argument carries the delimiter and the value, as
    /// in report=on. Flags must match exactly. The prefix test also matches a longer name that
    /// starts with this name.
    /// </summary>
    private static bool AttributeEquals(string argument, CliParameterAttribute attribute, StringComparison stringComparison)
    {
        var result = attribute.HasValue
      ? argument.StartsWith(attribute.ParameterName, stringComparison)
      : argument.Equals(attribute.ParameterName, stringComparison);

        if (!result && !string.IsNullOrEmpty(attribute.ShortParameterName))
        {
            result = attribute.HasValue
          ? argument.StartsWith(attribute.ShortParameterName, stringComparison)
          : argument.Equals(attribute.ShortParameterName, stringComparison);
        }

        if (!result && !string.IsNullOrEmpty(attribute.AlternateParameterName))
        {
            result = attribute.HasValue
          ? argument.StartsWith(attribute.AlternateParameterName, stringComparison)
          : argument.Equals(attribute.AlternateParameterName, stringComparison);
        }

        return result;
    }

    [DllImport("shell32.dll", SetLastError = true)]
    private static extern IntPtr CommandLineToArgvW(
       [MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

    /// <summary>
    /// Splits a command line as CommandLineToArgvW does: white space separates arguments unless
    /// quoted; 2n backslashes before a quote give n and the quote delimits, 2n+1 give n and a
    /// literal quote; other backslashes are literal.
    /// </summary>
    private static string[] SplitCommandLine(string commandLine)
    {
        var args = new System.Collections.Generic.List<string>();
        var current = new StringBuilder();
        var inQuotes = false;
        var hasArgument = false;
        var line = commandLine ?? string.Empty;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (c == '\\')
            {
                var start = i;
                while (i < line.Length && line[i] == '\\')
                {
                    i++;
                }

                var count = i - start;
                if (i < line.Length && line[i] == '"')
                {
                    current.Append('\\', count / 2);
                    if (count % 2 == 1)
                    {
                        current.Append('"');
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else
                {
                    current.Append('\\', count);
                    i--;
                }

                hasArgument = true;
            }
            else if (c == '"')
            {
                inQuotes = !inQuotes;
                hasArgument = true;
            }
            else if (char.IsWhiteSpace(c) && !inQuotes)
            {
                if (hasArgument)
                {
                    args.Add(current.ToString());
                    current.Clear();
                    hasArgument = false;
                }
            }
            else
            {
                current.Append(c);
                hasArgument = true;
            }
        }

        if (hasArgument)
        {
            args.Add(current.ToString());
        }

        return args.ToArray();
    }

    private static string[] CommandLineToArgs(string commandLine)
    {
        // shell32 is there on Windows only; elsewhere the same rules are applied here.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            return SplitCommandLine(commandLine);
        }

        // CommandLineToArgvW returns a single allocated block, so a single free afterwards
        // releases the pointer array and all of its strings.
        var argv = CommandLineToArgvW(commandLine, out var argc);

        if (argv == IntPtr.Zero)
        {
            // The error code must be read right after the call, before any other interop call can
            // overwrite it.
            var lastWinOut32Error = Marshal.GetLastWin32Error();
            if (lastWinOut32Error != 0)
                throw new Win32Exception(lastWinOut32Error);
            else
                throw new Win32Exception("Unknown win32 error.");
        }

        // An empty command line gives the executable path as a single argument, so the array is
        // normally never empty.
        var args = new string[argc];

        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                // argv is an array of pointers, so each slot is pointer-sized: 4 bytes in a 32-bit
                // process and 8 in a 64-bit one.
                IntPtr p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
                args[i] = Marshal.PtrToStringUni(p);
            }
        }
        finally
        {
            // The shell documents LocalFree for this block; FreeHGlobal calls LocalFree on
            // Windows, so the two are equivalent here.
            Marshal.FreeHGlobal(argv);
        }

        return args;
    }
}
