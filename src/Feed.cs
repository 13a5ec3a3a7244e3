using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Velopack;
using Velopack.Sources;

namespace LabMate;

/// <summary>
/// Keeps Lab Mate up to date from a static web feed through the Velopack client, and fetches
/// the daily standings file from the same place.
/// </summary>
internal sealed class Feed : IDisposable
{
    /// <summary>Where every document is fetched from.</summary>
    public const string Home = "https://downloads.example/download/beta/";

    private readonly string home;
    private readonly string dailyFolder;
    private readonly Action<string> log;
    private readonly HttpClient http;
    private readonly SemaphoreSlim gate = new(1, 1);

    public bool Online { get; private set; }

    /// <summary>The version that is downloaded and waiting for a restart, if any.</summary>
    public string Waiting { get; private set; }

    public string Status { get; private set; } = "Not checked yet";
    public DateTime LastCheck { get; private set; }

    public TimeSpan? ClockOff { get; private set; }

    public Feed(string home, string dailyFolder, string version, Action<string> log)
    {
        // A trailing slash is added so that appending "api/daily/..." always yields a path under
        // the feed root rather than replacing its last segment.
        this.home = home.EndsWith('/') ? home : home + "/";
        this.dailyFolder = dailyFolder;
        this.log = log;
        http = new HttpClient { Timeout = TimeSpan.FromSeconds(40) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("LabMate/" + version);
    }

    public string? FirstMark { get; set; }
    public Action? FirstMarkSent { get; set; }

    /// <summary>
    /// Brings the daily standings file up to date from the feed and removes any other file in the
    /// daily folder; true when something changed. One pass at a time.
    /// </summary>
    public async Task<bool> GetDays(string? wanted)
    {
        // Only one pass runs at a time. The finally block releases the gate on every return path,
        // including the early ones.
        await gate.WaitAsync();
        try
        {
            if (App.Paused) { return false; }
            if (wanted == null) { return false; }
            byte[] day;
            try
            {
                // The tick count makes each request URL unique, so a cache keyed on the URL cannot
                // return an earlier day.
                using var res = await http.GetAsync(home + "api/daily/date.json?v=" + DateTime.UtcNow.Ticks);
                if (!res.IsSuccessStatusCode) { return false; }
                using var doc = JsonDocument.Parse(await res.Content.ReadAsStringAsync());
                // The day is the name of the first property of the JSON object. An empty object
                // makes First throw, which is caught below and counts as a failed fetch. The
                // newline lets it compare with the local first line read back with a newline.
                day = Encoding.UTF8.GetBytes(doc.RootElement.EnumerateObject().First().Name + "\n");
            }
            catch (Exception e) when (e is not OutOfMemoryException)
            {
                return false;   // try again later
            }
            Directory.CreateDirectory(dailyFolder);
            bool changed = false;
            // ToList takes the whole listing before deleting anything. A file that cannot be
            // deleted is left for a later pass.
            foreach (string file in Directory.EnumerateFiles(dailyFolder).Where(f => f != wanted).ToList())
            {
                try { File.Delete(file); changed = true; } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
            // A missing file gives no bytes, which never hash the same as the day (that always
            // holds at least "\n"), so a missing file is always downloaded.
            byte[] mine = File.Exists(wanted) ? Encoding.UTF8.GetBytes(File.ReadLines(wanted).FirstOrDefault() + "\n") : [];   // the file's first line is its day
            if (Sha(mine) == Sha(day)) { return changed; }
            try
            {
                // The standings file is fetched under its own file name.
                using var res = await http.GetAsync(home + "api/daily/" + Path.GetFileName(wanted));
                if (!res.IsSuccessStatusCode) { return changed; }   // try again later
                byte[] got = await res.Content.ReadAsByteArrayAsync();
                await File.WriteAllBytesAsync(wanted, got);
                log("  Daily standings " + Path.GetFileName(wanted));
                FirstMarkSent?.Invoke();
                return true;
            }
            catch (Exception e) when (e is IOException or HttpRequestException or TaskCanceledException or UnauthorizedAccessException)
            {
                // Deletions made earlier in this pass still count as a change even when the
                // download fails.
                return changed;
            }
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Uses a build that is already downloaded, else looks for a new one and downloads it; it
    /// takes over at the next start, or right away when applyNow is set.
    /// </summary>
    public async Task GetUpdate(bool applyNow = false)
    {
        try
        {
            var manager = new UpdateManager(new SimpleWebSource(home), options: null);
            if (!manager.IsInstalled) { return; }   // not an installed copy, e.g. a debug run
            // A build already waiting for the restart is the whole update.
            if (manager.UpdatePendingRestart is { } pending)
            {
                Waiting = pending.Version.ToString();
                if (applyNow)   // take it up now instead of at the next restart
                {
                    log("First start: restarting into Lab Mate " + Waiting);
                    manager.ApplyUpdatesAndRestart(pending);
                }
                return;
            }
            var found = await manager.CheckForUpdatesAsync();
            if (found == null) { return; }
            // Waiting is set only after the download finishes, so it never names a build that is
            // only partly fetched.
            await manager.DownloadUpdatesAsync(found);
            Waiting = found.TargetFullRelease.Version.ToString();
            if (applyNow)
            {
                log("First start: Lab Mate " + Waiting + " downloaded, restarting into it");
                manager.ApplyUpdatesAndRestart(found.TargetFullRelease);
                return;
            }
            log("Lab Mate " + Waiting + " downloaded. It will be used the next time Lab Mate starts");
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            log("Update check failed: " + e.Message);
        }
    }

    /// <summary>
    /// Lowercase hex of SHA-256, used only to compare two byte arrays.
    /// </summary>
    private static string Sha(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));
    public void Dispose() { http.Dispose(); gate.Dispose(); }
}
