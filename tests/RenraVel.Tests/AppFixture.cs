using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using HeadlessHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace RenraVel.Tests;

/// <summary>
/// The server stand-in on a free loopback port and the app started through the headless host, once
/// for all tests of the "app" collection (MAUI keeps its application and settings in statics).
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public string ServerUrl { get; private set; }
    public string DataDir { get; } = Directory.CreateTempSubdirectory("renravel-app-").FullName;
    public Host Host { get; private set; }
    public WebApplication Server { get; private set; }
    public IServiceProvider Services => Host.App.Services;
    /// <summary>The pages shown from the start until the first page the start-up routed to.</summary>
    public List<string> StartPages { get; private set; }

    public async Task InitializeAsync()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ServerUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        await StartServerAsync();

        // The app's own settings file, pointed at this server.
        var settingsPath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var settings = JsonNode.Parse(File.ReadAllText(settingsPath));
        settings["Api"]["BaseUrl"] = ServerUrl + "/";
        settings["Web"]["BaseUrl"] = ServerUrl + "/";
        File.WriteAllText(settingsPath, settings.ToJsonString());

        Host = Host.Start(RenraVel.MauiProgram.CreateMauiApp, DataDir, TextWriter.Null);
        WaitFor(page => !page.Contains("(BootstrapPage)"), TimeSpan.FromSeconds(60));
        StartPages = Host.Screen.Shown.ToList();
    }

    public async Task StartServerAsync()
    {
        Server = ZalratorApi.ApiHost.Build([], b => b.Configuration["Urls"] = ServerUrl);
        await Server.StartAsync();
    }

    public async Task StopServerAsync()
    {
        await Server.StopAsync();
        await Server.DisposeAsync();
    }

    /// <summary>Shows the page until it matches (the app works asynchronously), and returns it.</summary>
    public string WaitFor(Func<string, bool> done, TimeSpan timeout)
    {
        var end = DateTime.UtcNow + timeout;
        string page;
        while (!done(page = Host.Run("show")) && DateTime.UtcNow < end)
            Thread.Sleep(250);
        Assert.True(done(page), "the page never got there:\n" + page);
        return page;
    }

    /// <summary>The number the page gives the element on the line after <paramref name="label"/> (or on its line).</summary>
    public static string NumberNear(string page, string label, string kind)
    {
        var lines = page.Split('\n');
        var at = Array.FindIndex(lines, l => l.Contains(label));
        Assert.True(at >= 0, $"no \"{label}\" on the page:\n{page}");
        var line = lines.Skip(at).First(l => l.Contains($"] {kind}"));
        return line.Trim()[1..line.Trim().IndexOf(']')];
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    public async Task DisposeAsync()
    {
        Host?.Ui.Stop();
        await StopServerAsync();
    }
}

[CollectionDefinition("app")]
public sealed class AppCollection : ICollectionFixture<AppFixture>;
