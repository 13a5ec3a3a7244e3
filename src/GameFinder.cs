using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace LabMate;

/// <summary>
/// Finds the folder Path of Exile is installed in, from the standard game launcher or Steam
/// install and the Steam library folders.
/// </summary>
public static partial class GameFinder
{
    /// <summary>True if this folder really is Path of Exile's - i.e. it has the live log.</summary>
    public static bool Holds(string folder) =>
        folder.Length > 0 && File.Exists(Path.Combine(folder, "logs", "Client.txt"));

    /// <summary>The first folder in the list that really holds the game, or null.</summary>
    public static string? Find()
    {
        // Candidates are produced lazily in priority order, so Steam's library file is read only
        // if no earlier folder holds the game.
        foreach (string folder in Candidates())
        {
            // A malformed or unreadable folder path skips that candidate instead of ending the
            // search.
            try { if (Holds(folder)) { return folder; } }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException) { }
        }
        return null;
    }

    /// <summary>The registered install location, then the default launcher and Steam folders, then each Steam library folder listed in Steam's libraryfolders.vdf.</summary>
    static IEnumerable<string> Candidates()
    {
        // A missing registry key just means the game was never installed through the launcher.
        string? location = null;
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(@"Software\GrindingGearGames\Path of Exile");
            // A value that is not a string is treated as absent.
            location = key?.GetValue("InstallLocation") as string;
        }
        catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException) { }
        if (!string.IsNullOrWhiteSpace(location)) { yield return location.TrimEnd('\\'); }

        string programs = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        yield return Path.Combine(programs, "Grinding Gear Games", "Path of Exile");

        string steam = Path.Combine(programs, "Steam");
        yield return Path.Combine(steam, "steamapps", "common", "Path of Exile");

        string library;
        // Without Steam's library file, the list ends after the default folders.
        try { library = File.ReadAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf")); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { yield break; }
        // Steam's own file: the path of every library folder it lists.
        foreach (Match r in LibraryPath().Matches(library))
        {
            // The file escapes backslashes by doubling them, so "D:\\\\Games" becomes D:\Games
            // here.
            yield return Path.Combine(r.Groups[1].Value.Replace("\\\\", "\\"), "steamapps", "common", "Path of Exile");
        }
    }

    /// <summary>
    /// Captures the quoted value that follows each "path" key, allowing any whitespace between
    /// them.
    /// </summary>
    [GeneratedRegex("\"path\"\\s+\"([^\"]+)\"")]
    private static partial Regex LibraryPath();
}
