using System.IO;
using System.Text.Json;
using Velopack;

namespace LabMate;

/// <summary>
/// The start: loads the player's worths, then runs the start pass, replays a recorded screen
/// (marks CARDS.json) or sets worths (worth Reward=N).
/// </summary>
static class App
{
    /// <summary>While true, the feed fetches nothing.</summary>
    public static bool Paused { get; set; }

    public static async Task Main(string[] args)
    {
        bool firstRun = false;
        // Velopack's Run goes first in Main so its install and update hooks act before anything
        // else; the first-run hook only sets the flag that Start passes on as applyNow.
        VelopackApp.Build().OnFirstRun(_ => firstRun = true).Run();
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "LabMate");
        Directory.CreateDirectory(data);
        string worthFile = Path.Combine(data, "worth.json");
        // Loaded before the arguments are read, so every command sees the saved worths.
        FateRules.Load(worthFile);
        // "marks" needs a file name; anything after it is passed on as flags.
        if (args.Length == 0) { await Start(data, firstRun); }
        else if (args[0] == "marks" && args.Length > 1) { Marks(args[1], args[2..]); }
        else if (args[0] == "worth") { Worth(worthFile, args[1..]); }
        else { Console.WriteLine("Use: LabMate | marks CARDS.json [--trade] [--no-maps] [--samples] | worth Reward=N ..."); }
    }

    /// <summary>Brings Lab Mate and the daily standings up to date, then says where the game is and how it is set up.</summary>
    static async Task Start(string data, bool firstRun)
    {
        string version = typeof(App).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        Console.WriteLine("Lab Mate " + version);
        string daily = Path.Combine(data, "daily");
        // LABMATE_FEED replaces Feed.Home. The feed is disposed before the game checks run.
        using (var feed = new Feed(Environment.GetEnvironmentVariable("LABMATE_FEED") ?? Feed.Home, daily, version, Console.WriteLine))
        {
            await feed.GetUpdate(applyNow: firstRun);
            await feed.GetDays(Path.Combine(daily, "standings.txt"));
        }
        Console.WriteLine("Game folder: " + (GameFinder.Find() ?? "not found"));
        var setup = new GameSetup();
        setup.Refresh();
        foreach (SetupCheck check in setup.Checks())
        {
            Console.WriteLine($"{check.State,-4}  {check.Name}: {check.Text}");
        }
    }

    /// <summary>Replays a recorded screen: a mark per line, then the summary.</summary>
    static void Marks(string cardsFile, string[] flags)
    {
        // A file holding just null gives an empty list. The Web options match property names
        // without regard to case.
        var cards = JsonSerializer.Deserialize<List<FateCard>>(File.ReadAllText(cardsFile), JsonSerializerOptions.Web) ?? [];
        // The flags go into statics that FateRules.Marks reads, so they must be set before the
        // call.
        FateRules.Trade = flags.Contains("--trade");
        FateRules.InMaps = !flags.Contains("--no-maps");
        FateRules.AskSamples = flags.Contains("--samples");
        var (marks, summary, _) = FateRules.Marks(cards);
        foreach (FateMark m in marks)
        {
            Console.WriteLine($"{m.Label,-7} {m.Score,3}  {m.Tag,-20} tier {m.Tier}  at {m.X},{m.Y}  {m.Tooltip.ReplaceLineEndings("; ")}");
        }
        Console.WriteLine(summary);
    }

    /// <summary>Sets the named worths (an empty value puts the default back) and lists them.</summary>
    static void Worth(string worthFile, string[] pairs)
    {
        // Split at the first '=' only. "Maps=", "Maps" or a value that is not a number gives null,
        // which puts the default back. A name given twice throws.
        var worths = pairs.Select(p => p.Split('=', 2))
            .ToDictionary(p => p[0], p => p.Length > 1 && int.TryParse(p[1], out int n) ? n : (int?)null);
        FateRules.SetProfile(worthFile, worths);
        foreach (object line in FateRules.WorthList(worths.Keys))
        {
            Console.WriteLine(line);
        }
    }
}
