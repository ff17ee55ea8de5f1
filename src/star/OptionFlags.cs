/*
 * Registers no-value command options together with callbacks that copy each option onto a settings
 * object. HasAnySet tells whether the user gave any of the options. Apply runs every callback,
 * including those whose flag was absent, so each target property ends up reflecting presence.
 */
using McMaster.Extensions.CommandLineUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotnetStar
{
    internal class OptionFlags<T>
    {
        private readonly CommandLineApplication command;

        public bool HasAnySet => options.Keys.Any(o => o.HasValue());

        private IDictionary<CommandOption, Action<CommandOption, T>> options = new Dictionary<CommandOption, Action<CommandOption, T>>();

        public OptionFlags(CommandLineApplication app)
        {
            this.command = app;
        }

        public OptionFlags<T> Option(string template, string description, Action<CommandOption, T> callback)
        {
            // The option is registered as NoValue, so HasValue only reports whether the switch
            // appeared.
            var option = command.Option(template, description, CommandOptionType.NoValue);

            options.Add(option, callback);
            return this;
        }

        public void Apply(T instance)
        {
            foreach (var pair in options)
            {
                pair.Value(pair.Key, instance);
            }
        }
    }
}
