/*
 * Blocks the process for up to sixty seconds until a debugger attaches, or only when a named
 * environment variable holds a non-empty value.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Starcounter.Database.Binding.Diagnostics
{
  internal class DebugUtilities
  {
    public static void PromptAttach()
    {
      var secondsLeft = 60;
      var pid = Process.GetCurrentProcess().Id;
      while (secondsLeft > 0)
      {
        if (Debugger.IsAttached)
          break;

        // Prints at 60, 50, 40, 30, 20 and 10 seconds left, because the loop ends once the count
        // reaches 0.
        if (secondsLeft % 10 == 0)
          Console.WriteLine("Waiting {0}s for debugger to attach to PID {1}.", secondsLeft, pid);

        Thread.Sleep(1000);
        secondsLeft--;
      }
    }

    public static void PromptAttachIfConfigured(string environmentVariableName)
    {
      var value = Environment.GetEnvironmentVariable(environmentVariableName);
      if (!string.IsNullOrEmpty(value))
      {
        PromptAttachDebuggerIfNotAttached();
      }
    }

    public static void PromptAttachDebuggerIfNotAttached()
    {
      if (!Debugger.IsAttached)
      {
        PromptAttach();
      }
    }
  }
}
