using System.Globalization;
using System.IO;

namespace LabMate;

/// <summary>
/// One line of Lab Mate's plain language report on whether the game is set up for it.
/// Id names the check, so the window can recognise the same one between two reports.
/// State is ok, warn (a real but non blocking problem) or fail (the tool will not work like this).
/// </summary>
public sealed record SetupCheck(string Id, string Name, string State, string Text);

/// <summary>
/// Reads the game's own options file and tells Lab Mate whether the game is set up for the tool.
/// Path of Exile keeps its options at <c>Documents\My Games\Path of Exile\production_Config.ini</c>.
/// </summary>
public sealed class GameSetup
{
    private readonly string file;
    /// <summary>
    /// Option names match regardless of case.
    /// </summary>
    private readonly Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
    private DateTime stamp;   // the file as the tool last read it

    public GameSetup()
    {
        file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Games", "Path of Exile", "production_Config.ini");
    }

    /// <summary>Reads the options file again when it changed since the last read: every key=value line.</summary>
    public void Refresh()
    {
        try
        {
            DateTime written = File.GetLastWriteTimeUtc(file);
            // An unchanged write time skips the read. Stamp moves only after a full read, so a
            // failed read is tried again next time.
            if (written == stamp) { return; }
            // Clearing first stops options removed from the file from lingering.
            values.Clear();
            foreach (string line in File.ReadLines(file))
            {
                int eq = line.IndexOf('=');
                // Lines without '=' or with nothing before it are skipped. A repeated key keeps
                // its last value.
                if (eq > 0) { values[line[..eq].Trim()] = line[(eq + 1)..].Trim(); }
            }
            stamp = written;
            Found = true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { values.Clear(); Found = false; }
    }

    /// <summary>True when the game's options file exists and was read.</summary>
    public bool Found { get; private set; }

    private string? Text(string key) => values.TryGetValue(key, out string? value) ? value : null;

    private bool? Flag(string key)
    {
        string? value = Text(key);
        // A missing option gives null; any value other than "true" counts as false.
        return value == null ? null : value.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    private double? Number(string key)
    {
        string? value = Text(key);
        // The invariant culture makes "1.5" parse the same whatever the user's locale.
        return value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : null;
    }

    /// <summary>The value of an option to show, or null if the file has no such option.</summary>
    public string? Option(string key) => Text(key);

    public bool? TrueFullScreen => Flag("fullscreen");

    public int? Width
    {
        // The cast truncates toward zero: 1920.7 gives 1920.
        get { double? n = Number("resolution_width"); return n == null ? null : (int)n; }
    }

    public int? Height
    {
        get { double? n = Number("resolution_height"); return n == null ? null : (int)n; }
    }

    /// <summary>True when the game's highlight key is Alt (key code 18).</summary>
    public bool HighlightIsAlt
    {
        // Only the first space-separated field is compared, so "18 0 0" counts as Alt.
        get { string? value = Text("highlight"); return value != null && value.Split(' ')[0] == "18"; }
    }

    /// <summary>
    /// What Lab Mate would tell the player about the game's setup, one line per thing it checks: whether it could read the file at all, and whether the game is in Fullscreen rather than a windowed mode.
    /// </summary>
    public IEnumerable<SetupCheck> Checks()
    {
        // An unreadable file yields a single warning and no further checks.
        if (!Found)
        {
            yield return new SetupCheck("options", "Game options", "warn",
                "Lab Mate could not read the game's options file, so it cannot check your setup for you");
            yield break;
        }
        // A missing fullscreen option counts as windowed.
        if (TrueFullScreen == true)
        {
            yield return new SetupCheck("window", "Window mode", "fail",
                "The game is in Fullscreen mode, and nothing can be drawn over that. "
                + "In the game's Graphics options, set Display Mode to Windowed Fullscreen");
        }
        else
        {
            // The size is shown only when both width and height parsed.
            string size = Width is int w && Height is int h ? $"Windowed, {w} x {h}" : "Windowed";
            yield return new SetupCheck("window", "Window mode", "ok", size);
        }
    }
}
