#nullable disable


using System;
using System.Data.Common;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// Parses a connection string.
  /// </summary>
  internal class ConnectionString
  {
    /// <summary>
    /// Underlying parser/builder
    /// </summary>
    private readonly DbConnectionStringBuilder builder;

    /// <summary>
    /// Type/name of the database.
    /// </summary>
    /// <exception cref="InvalidOperationException">Missing <c>Database</c></exception>
    public string Database => GetValue(nameof(Database), required: true);

    /// <summary>
    /// Mode describing what action should be performed, when the database doesn't exists.
    /// </summary>
    /// <remarks>Default: Mode.CreateIfNotExists</remarks>
    public DatabaseOpenMode OpenMode => TryGetEnumValue(nameof(OpenMode), out DatabaseOpenMode result) ? result : DatabaseOpenMode.CreateIfNotExists;

    /// <summary>
    /// Mode describing requirements for starting the database, before opening it.
    /// </summary>
    /// <remarks>Default: StartMode.StartIfNotRunning</remarks>
    public DatabaseStartMode StartMode => TryGetEnumValue(nameof(StartMode), out DatabaseStartMode result) ? result : DatabaseStartMode.StartIfNotRunning;

    /// <summary>
    /// Mode describing requirements for stopping the database, after closing it.
    /// </summary>
    /// <remarks>Default: StopMode.IfWeStarted</remarks>
    public DatabaseStopMode StopMode => TryGetEnumValue(nameof(StopMode), out DatabaseStopMode result) ? result : DatabaseStopMode.IfWeStarted;

    /// <summary>
    /// Number of database contexts; a limit on the number of transactions executed concurrently.
    /// </summary>
    public uint ContextCount => GetUIntValue(nameof(ContextCount)) ?? DefaultContextCount;

    /// <summary>
    /// Gets database context count based on Environment.ProcessorCount.
    /// </summary>
    /// <remarks>
    /// Twice the processor count, kept between 2 and 24.
    /// </remarks>
    internal uint DefaultContextCount
    {
      // Clamped to the range [2, 24]. For example, 4 processors give 8, 16 give 24 (32 is capped),
      // and 1 gives 2.
      get
      {
        var result = (uint)(Environment.ProcessorCount * 2);

        if (result > 24)
          return 24;

        if (result < 2)
          return 2;

        return result;
      }
    }

    /// <summary>
    /// Parses <paramref name="value" />.
    /// </summary>
    /// <param name="value">Connection string</param>
    /// <returns>The parsed connection string</returns>
    /// <exception cref="ArgumentNullException"><paramref name="value"/> is null or empty.</exception>
    public static ConnectionString Parse(string value)
    {
      if (string.IsNullOrEmpty(value))
        throw new ArgumentNullException(nameof(value));

      return new ConnectionString(value);
    }

    private ConnectionString(string value)
    {
      builder = new DbConnectionStringBuilder
      {
        ConnectionString = value
      };
    }

    /// <summary>
    /// Returns null when the key is absent and not required. DbConnectionStringBuilder keys are
    /// case-insensitive.
    /// </summary>
    private string GetValue(string key, bool required = false)
    {
      if (!builder.TryGetValue(key, out var boxedValue))
      {
        if (required)
          throw new InvalidOperationException($"Connection string \"{builder.ConnectionString}\" missing required property \"{key}\"");
        else
          return null;
      }

      // The builder stores parsed values as strings, so this cast holds for values that came from
      // parsing.
      return (string)boxedValue;
    }

    private bool? GetBoolValue(string key, bool required = false)
    {
      var value = GetValue(key, required);
      if (value is null)
        return null; // Not required, and not specified.
      if (!bool.TryParse(value, out var result))
        throw new FormatException($"Connection string (\"{builder.ConnectionString}\"), property \"{key}\": can't parse \"{value}\" to a boolean");
      return result;
    }

    private uint? GetUIntValue(string key, bool required = false)
    {
      var value = GetValue(key, required);
      if (value is null)
        return null; // Not required, and not specified.

      // Rejects negative and non-numeric values. A value of 0 is accepted here unchanged.
      if (!uint.TryParse(value, out var result))
        throw new FormatException($"Connection string (\"{builder.ConnectionString}\"), property \"{key}\": can't parse \"{value}\" to an unsigned integer");

      return result;
    }

    /// <summary>
    /// Returns false only when the key is absent. Present but invalid values throw instead of
    /// falling back to the default.
    /// </summary>
    private bool TryGetEnumValue<T>(string key, out T result, bool required = false)
      where T : Enum
    {
      var value = GetValue(key, required);
      if (value is null)
      {
        result = default;
        return false;
      }

      // Enum.TryParse accepts numeric strings and combined names. IsDefined rejects values that do
      // not match a single declared member, such as "99".
      if (!Enum.TryParse(typeof(T), value, out var boxedResult) || !Enum.IsDefined(typeof(T), boxedResult))
      {
        var opts = string.Join("|", Enum.GetNames(typeof(T)));
        throw new FormatException($"Connection string (\"{builder.ConnectionString}\"), property \"{key}\": can't parse \"{value}\" to any of the valid options: {opts}");
      }

      result = (T)boxedResult;
      return true;
    }
  }
}
