/*
 * Runs Feed against an HttpListener that the test serves on a free loopback port. Each request's
 * path is queued in asked and answered with the current status, with a JSON body for .json paths
 * and plain text otherwise. Feed logs into logged, and Dispose clears App.Paused, disposes the
 * feed and closes the server.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Velopack;

namespace LabMate.Tests;

/// <summary>Feed against a feed that the test serves itself on 127.0.0.1.</summary>
public sealed class FeedTests : IDisposable
{
    readonly HttpListener server = new();
    readonly ConcurrentQueue<string> asked = new();
    readonly List<string> logged = [];
    readonly string daily = Path.Combine(Directory.CreateTempSubdirectory().FullName, "daily");
    readonly Feed feed;
    int status = 200;

    public FeedTests()
    {
        // Port 0 lets the system pick a free port, which is read and released before HttpListener
        // takes it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string home = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        server.Prefixes.Add(home);
        server.Start();
        // Serve runs unawaited. Closing the server makes GetContextAsync throw, which ends the
        // loop.
        _ = Serve();
        feed = new Feed(home, daily, "1.0.0", logged.Add);
    }

    async Task Serve()
    {
        while (server.IsListening)
        {
            HttpListenerContext context;
            try { context = await server.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
            string path = context.Request.Url!.AbsolutePath;
            asked.Enqueue(path);
            context.Response.StatusCode = status;
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(path.EndsWith(".json") ? "{\"2026-12-11\": 1}" : "2026-12-11\nrank 1\n"));
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        App.Paused = false;
        feed.Dispose();
        server.Close();
    }

    [Fact]
    public async Task GetDaysDownloadsTheStandingsOnceAndRemovesOtherFiles()
    {
        string wanted = Path.Combine(daily, "standings.txt");
        Directory.CreateDirectory(daily);
        File.WriteAllText(Path.Combine(daily, "old.txt"), "");
        Assert.True(await feed.GetDays(wanted));
        Assert.Equal(["standings.txt"], Directory.GetFiles(daily).Select(Path.GetFileName));
        Assert.Equal("2026-12-11\nrank 1\n", File.ReadAllText(wanted));

        // The second call finds date.json unchanged, so it returns false and asks for nothing
        // else.
        Assert.False(await feed.GetDays(wanted));   // current: only date.json is asked for
        Assert.Equal(["/api/daily/date.json", "/api/daily/standings.txt", "/api/daily/date.json"], asked);
    }

    [Fact]
    public async Task GetDaysFetchesNothingWhilePausedOrWithNothingWanted()
    {
        // A null target returns false before any request is made, and so does a pause.
        Assert.False(await feed.GetDays(null));
        App.Paused = true;
        Assert.False(await feed.GetDays(Path.Combine(daily, "standings.txt")));
        Assert.Empty(asked);
    }

    [Fact]
    public async Task GetDaysGivesUpWhenTheFeedAnswersWithAnError()
    {
        status = 500;
        Assert.False(await feed.GetDays(Path.Combine(daily, "standings.txt")));
        // On a 500 answer the daily folder is never created.
        Assert.False(Directory.Exists(daily));
    }

    [Fact]
    public async Task GetUpdateOfACopyThatIsNotInstalledDoesNothing()
    {
        // Velopack runs first, as in Main. For a copy that is not installed, GetUpdate sets no
        // Waiting and logs nothing.
        VelopackApp.Build().Run();   // as the start does first
        await feed.GetUpdate(applyNow: true);
        Assert.Null(feed.Waiting);
        Assert.Empty(logged);
    }
}
