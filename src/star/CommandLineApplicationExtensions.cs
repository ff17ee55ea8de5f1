/*
 * Adds shared command-line parts: a required single-value argument for the database directory, and
 * a repeatable -f/--format option whose letters and descriptions are listed in the extended help
 * text.
 */
using System;
using System.Collections.Generic;

using McMaster.Extensions.CommandLineUtils;

namespace DotnetStar
{
    internal static class CommandLineApplicationExtensions
    {
        public static CommandArgument AddDbArgument(this CommandLineApplication app)
        {
            return app.Argument(
                "db",
                "Directory path to the database",
                false
            ).IsRequired();
        }

        public static CommandOption FormatOption(this CommandLineApplication app, params (char, string)[] formatters)
        {
            CommandOption formatting = app.Option("-f|--format", "Formatting options", CommandOptionType.MultipleValue);
            // Replaces any existing extended help text. Each formatter then adds one indented
            // line, so ('c', "Name of column") adds "  c  Name of column".
            app.ExtendedHelpText = Environment.NewLine + "Formats";
            foreach ((char option, string description) in formatters)
            {
                app.ExtendedHelpText += $"{Environment.NewLine}  {option}  {description}";
            }
            return formatting;
        }
    }
}
