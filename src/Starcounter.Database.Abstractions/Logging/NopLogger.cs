using System;
using Microsoft.Extensions.Logging;

namespace Starcounter.Database.Logging
{
    /// <summary>
    /// A logger that drops every message; the default when no logging is configured.
    /// </summary>
    public class NopLogger : ILogger
    {
        public static readonly NopLogger Instance = new NopLogger();

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => false;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
        }

        /// <summary>
        /// Hands out <see cref="Instance"/> for every category.
        /// </summary>
        public class Factory : ILoggerFactory
        {
            public void AddProvider(ILoggerProvider provider)
            {
            }

            public ILogger CreateLogger(string categoryName) => Instance;

            public void Dispose()
            {
            }
        }
    }
}
