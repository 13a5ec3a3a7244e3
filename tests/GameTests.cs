/*
 * Tests GameSetup and GameFinder with HOME and the current folder moved to a fresh temporary
 * folder, and restores both in Dispose. Options writes the game's options file under Documents.
 * Game makes a folder count as a game by giving it logs/Client.txt.
 */
using System.IO;

namespace LabMate.Tests;

/// <summary>GameSetup and GameFinder, with HOME and the current folder in a temporary folder.</summary>
public sealed class GameTests : IDisposable
{
    readonly string home = Directory.CreateTempSubdirectory().FullName;
    readonly string? oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string oldFolder = Environment.CurrentDirectory;

    public GameTests()
    {
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.CurrentDirectory = home;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", oldHome);
        Environment.CurrentDirectory = oldFolder;
    }

    string Options(string text)
    {
        string file = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "Documents", "My Games", "Path of Exile")).FullName, "production_Config.ini");
        File.WriteAllText(file, text);
        return file;
    }

    static string Game(string folder)
    {
        Directory.CreateDirectory(Path.Combine(folder, "logs"));
        File.WriteAllText(Path.Combine(folder, "logs", "Client.txt"), "");
        return folder;
    }

    [Fact]
    public void WithoutTheOptionsFileTheReportSaysItCouldNotRead()
    {
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        var setup = new GameSetup();
        setup.Refresh();
        // With Documents present but no options file, the report holds only a warn for options.
        SetupCheck check = Assert.Single(setup.Checks());
        Assert.Equal(("options", "warn"), (check.Id, check.State));
    }

    [Fact]
    public void TheReportFollowsTheOptionsFile()
    {
        string file = Options("[DISPLAY]\nfullscreen = false\nresolution_width=1920\nresolution_height=1080\n[ACTION_KEYS]\nhighlight=18 0\n");
        var setup = new GameSetup();
        setup.Refresh();
        // The highlight key line makes HighlightIsAlt true, and a windowed mode with a size gives
        // one ok window check.
        Assert.True(setup.HighlightIsAlt);
        Assert.Equal(("window", "ok", "Windowed, 1920 x 1080"), setup.Checks().Select(c => (c.Id, c.State, c.Text)).Single());

        File.WriteAllText(file, "fullscreen=true\n");
        // The write time moves a minute ahead, so the rewritten file differs from the one already
        // read in time as well as in text.
        File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
        setup.Refresh();
        Assert.Equal(("window", "fail"), setup.Checks().Select(c => (c.Id, c.State)).Single());
        Assert.Null(setup.Width);
    }

    [Fact]
    public void TheRegisteredFolderComesFirstThenTheSteamLibraries()
    {
        string registered = Path.Combine(home, "PoE");
        // The registry key GameFinder reads is a folder under HOME/.registry/HKEY_CURRENT_USER.
        // InstallLocation is a file, and GetValue trims its trailing newline.
        string key = Directory.CreateDirectory(Path.Combine(home, ".registry", "HKEY_CURRENT_USER", "Software", "GrindingGearGames", "Path of Exile")).FullName;
        File.WriteAllText(Path.Combine(key, "InstallLocation"), registered + "\n");
        Directory.CreateDirectory(Path.Combine("Steam", "steamapps"));
        File.WriteAllText(Path.Combine("Steam", "steamapps", "libraryfolders.vdf"), $"\"0\"\n{{\n\t\"path\"\t\t\"{home}/Library\"\n}}\n");
        // Neither the registered folder nor the library listed in libraryfolders.vdf holds
        // logs/Client.txt yet, so Find gives null.
        Assert.Null(GameFinder.Find());

        string library = Game(Path.Combine(home, "Library", "steamapps", "common", "Path of Exile"));
        Assert.Equal(library, GameFinder.Find());
        // Once the registered folder holds the log too, Find returns it ahead of the library.
        Assert.Equal(Game(registered), GameFinder.Find());
    }
}
