/*
 * Maps a store id and data directory to the STAR_DB_NAME and STAR_DATA_PATH environment variables
 * and writes them, by default into the current process.
 */
using System;
using System.Collections.Generic;

namespace Starcounter.Database.TestResources
{
    /// <summary>
    /// Sets up environment variables.
    /// </summary>
    class InstanceEnvironment
    {
        public InstanceEnvironment(string instanceId, string storeLocation)
        {
            Variables = new Dictionary<string, string>
            {
                { "STAR_DB_NAME", instanceId },
                { "STAR_DATA_PATH", storeLocation }
            };
        }

        public IDictionary<string, string> Variables { get; }

        public void ApplyToEnvironment(EnvironmentVariableTarget target = EnvironmentVariableTarget.Process)
        {
            // Each pair is set on its own, and a variable with the same name already at the target
            // is overwritten.
            foreach (var (key, value) in Variables)
                Environment.SetEnvironmentVariable(key, value, target);
        }
    }
}
