/*
 * Copies KEY=VALUE lines from a dotenv-style file into process environment variables, and offers
 * FirstNonEmpty to pick the first set value from a list. Load remembers its path in PathToFile, so
 * a later call with no argument reads the same file again.
 */
namespace TradingBot;

public static class EnvFile
{
    public static string? PathToFile { get; private set; }

    /// <summary>
    /// Does nothing if no file has ever been given or the file is missing. Variables that are
    /// already set and non-empty are kept unless overwrite is true.
    /// </summary>
    public static void Load(string? path = null, bool overwrite = false)
    {
        if (!string.IsNullOrWhiteSpace(path))
            PathToFile = path;

        if (PathToFile is null || !File.Exists(PathToFile))
            return;

        foreach (var raw in File.ReadAllLines(PathToFile))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#'))
                continue;
            var eqIndex = line.IndexOf('=');
            // Skips lines with no '=' and lines that start with '=', since those have no key.
            if (eqIndex <= 0)
                continue;
            var key = line[..eqIndex].Trim();
            if (key.Length == 0)
                continue;
            if (!overwrite && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(key)))
                continue;
            var value = line[(eqIndex + 1)..].Trim();
            // Strips one pair of matching outer quotes, so KEY="a b" stores a b. A lone quote
            // character is left as it is.
            if (value.Length >= 2 &&
                ((value.StartsWith('"') && value.EndsWith('"')) ||
                 (value.StartsWith('\'') && value.EndsWith('\''))))
                value = value[1..^1];
            Environment.SetEnvironmentVariable(key, value);
        }
    }

    /// <summary>
    /// Returns the first argument that is not null or whitespace, trimmed, or null if there is
    /// none.
    /// </summary>
    public static string? FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();
        }

        return null;
    }
}
