using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using HeadlessHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zalrator.Data;

namespace RenraVel.Tests;

/// <summary>
/// The server stand-in on a free loopback port and the app started through the headless host, once
/// for all tests of the "app" collection (MAUI keeps its application and settings in statics).
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public string ServerUrl { get; private set; }
    /// <summary>The account the stand-in makes an admin (its AdminEmail setting).</summary>
    public string AdminEmail { get; } = NewEmail();
    public string DataDir { get; } = Directory.CreateTempSubdirectory("renravel-app-").FullName;
    public Host Host { get; private set; }
    public WebApplication Server { get; private set; }
    public IServiceProvider Services => Host.App.Services;
    /// <summary>The pages shown from the start until the first page the start-up routed to.</summary>
    public List<string> StartPages { get; private set; }
    /// <summary>The server's account of the guest that the first start made.</summary>
    public Zalrator.Identity.AppUser StartGuest { get; private set; }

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
        using var scope = Server.Services.CreateScope();
        StartGuest = await scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Identity.UserManager<Zalrator.Identity.AppUser>>()
            .FindByIdAsync(RenraVel.Helpers.AppSettings.UserId);
    }

    public async Task StartServerAsync()
    {
        Server = ZalratorApi.ApiHost.Build([], b =>
        {
            b.Configuration["Urls"] = ServerUrl;
            b.Configuration["AdminEmail"] = AdminEmail;
            b.Logging.AddProvider(new MailLog(Mails));
        });
        await Server.StartAsync();
    }

    public async Task StopServerAsync()
    {
        await Server.StopAsync();
        await Server.DisposeAsync();
    }

    /// <summary>
    /// The app started again as on a device that never ran it (no session, guest id or app
    /// language): the window gets a new AppShell, as App.CreateWindow gives it, and the host shows
    /// it; BootstrapPage registers a new guest and opens RegisterPage, which is returned.
    /// </summary>
    public async Task<string> FirstStartAsync()
    {
        await RenraVel.Services.Api.TokenStore.ClearAsync();
        (RenraVel.Helpers.AppSettings.UserId, RenraVel.Helpers.AppSettings.AppLanguage) = ("", "");
        Host.Ui.Invoke(() =>
        {
            Host.Screen.Window.Page = new RenraVel.AppShell();
            Host.Screen.Attach(Host.Screen.Window);
            return Task.FromResult(true);
        });
        return WaitFor(p => p.Contains("(RegisterPage)"), TimeSpan.FromSeconds(60));
    }

    /// <summary>Shows the page until it matches (the app works asynchronously), and returns it.</summary>
    public string WaitFor(Func<string, bool> done, TimeSpan timeout, string first = null)
    {
        var end = DateTime.UtcNow + timeout;
        string page = first == null ? null : Host.Run(first);
        while (!done(page = Host.Run("show")) && DateTime.UtcNow < end)
            Thread.Sleep(250);
        Assert.True(done(page), "the page never got there:\n" + page);
        return page;
    }

    /// <summary>The page after the app moved by itself to <paramref name="route"/>.</summary>
    public string Page(string route, Func<string, bool> more = null, string first = null)
        => WaitFor(p => p.Contains($"({route})") && (more == null || more(p)), TimeSpan.FromSeconds(20), first);

    /// <summary>Taps the element of <paramref name="kind"/> after <paramref name="label"/>; returns the page.</summary>
    public string Tap(string page, string label, string kind = "button") => Host.Run($"tap {NumberNear(page, label, kind)}");

    /// <summary>The number the page gives the element on the line after <paramref name="label"/> (or on its line).</summary>
    public static string NumberNear(string page, string label, string kind)
    {
        var lines = page.Split('\n');
        var at = Array.FindIndex(lines, l => l.Trim() == label);
        if (at < 0) at = Array.FindIndex(lines, l => l.Contains(label));
        Assert.True(at >= 0, $"no \"{label}\" on the page:\n{page}");
        var line = lines.Skip(at).First(l => l.Contains($"] {kind}"));
        return line.Trim()[1..line.Trim().IndexOf(']')];
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    public static string NewEmail() => $"p{Guid.NewGuid():N}"[..12] + "@example.com";

    /// <summary>A confirmed account on the server.</summary>
    public async Task<Zalrator.Identity.AppUser> AccountAsync(string email, string password)
    {
        using var scope = Server.Services.CreateScope();
        var user = ZalratorApi.AccountRoutes.NewUser("A");
        user.Email = email;
        user.EmailConfirmed = true;
        await scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Identity.UserManager<Zalrator.Identity.AppUser>>().CreateAsync(user, password);
        return user;
    }

    /// <summary>A new confirmed account, signed in through the app's own log-in call.</summary>
    public async Task<Zalrator.Identity.AppUser> SignInAsync(string email = null)
    {
        var login = new Zalrator.Contracts.Shared.LoginByEmailDto { Email = email ?? NewEmail(), Password = "secret12" };
        var user = await AccountAsync(login.Email, login.Password);
        await Get<RenraVel.Services.Api.AuthApiClient>().LoginByEmailAsync(login, default);
        return user;
    }

    /// <summary>
    /// Signs <paramref name="email"/> in through the login page (app language 繁體中文), waits for the
    /// two languages the server holds for them (English to learn, Traditional Chinese), and opens the
    /// official course <paramref name="course"/> from the Official tab.
    /// </summary>
    public async Task OpenOfficialCourseAsync(string userId, string email, string course)
    {
        RenraVel.Helpers.AppSettings.AppLanguage = "zh-TW";
        var login = WaitFor(p => p.Contains("(LoginPage)"), TimeSpan.FromSeconds(20), "go LoginPage");
        Host.Run($"type {NumberNear(login, "\"電子郵箱\"", "entry")} {email}");
        Host.Run($"type {NumberNear(login, "\"密碼\"", "entry")} secret12");
        Host.Run($"tap {NumberNear(login, "button \"登入\"", "button")}");
        WaitFor(p => p.Contains("(LessonPage)"), TimeSpan.FromSeconds(30));
        var languages = Get<Zalrator.Domain.Interfaces.IUserLanguageRepository>();
        var end = DateTime.UtcNow.AddSeconds(20);
        while ((await languages.GetAllAsync(userId)).Count < 2 && DateTime.UtcNow < end) await Task.Delay(200);
        (RenraVel.Helpers.AppSettings.LangTarget, RenraVel.Helpers.AppSettings.LangNative, RenraVel.Models.UserSession.Instance.Balance) = ("en", "zh-TW", 0);

        Host.Run("go ///official");
        // The list shows what the pull had stored when it loaded; Query loads it again.
        var page = WaitFor(p => p.Contains(course)
            || p.Contains("button \"Query\"") && Host.Run($"tap {NumberNear(p, "button \"Query\"", "button")}") == null, TimeSpan.FromSeconds(30));
        Host.Run($"item {NumberNear(page, "] list", "list")} {ItemOf(page, course)}");
    }

    /// <summary>The position in its list of the entry showing <paramref name="text"/>.</summary>
    public static int ItemOf(string page, string text)
    {
        var lines = page.Split('\n');
        var at = Array.FindIndex(lines, l => l.Trim() == text);
        var entry = lines.Take(at).Last(l => System.Text.RegularExpressions.Regex.IsMatch(l.Trim(), @"^\d+\.$"));
        return int.Parse(entry.Trim().TrimEnd('.'));
    }

    /// <summary>The tap area (or the element of <paramref name="kind"/>) just above the entry showing <paramref name="text"/>.</summary>
    public static string TapOf(string page, string text, string kind = "tap")
    {
        var lines = page.Split('\n');
        var tap = lines.Take(Array.FindIndex(lines, l => l.Trim() == text)).Last(l => l.Contains($"] {kind}"));
        return tap.Trim()[1..tap.Trim().IndexOf(']')];
    }

    /// <summary>The number of the <paramref name="nth"/> button showing <paramref name="text"/>.</summary>
    public static string Button(string page, string text, int nth = 0)
    {
        var line = page.Split('\n').Where(l => l.Contains($"button \"{text}\"")).ElementAt(nth).Trim();
        return line[1..line.IndexOf(']')];
    }

    /// <summary>Reads the server's database.</summary>
    public async Task<T> ServerAsync<T>(Func<RemoteDbContext, Task<T>> read)
    {
        using var scope = Server.Services.CreateScope();
        return await read(scope.ServiceProvider.GetRequiredService<RemoteDbContext>());
    }

    /// <summary>Reads the app's local database.</summary>
    public async Task<T> LocalAsync<T>(Func<LocalDbContext, Task<T>> read)
    {
        await using var db = await Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync();
        return await read(db);
    }

    /// <summary>
    /// The device as a fresh install holds it: no rows of the course and its lessons (items and
    /// translations included), and no sync marks.
    /// </summary>
    public Task ForgetCourseAsync(string courseUid) => LocalAsync(async db =>
    {
        var made = await db.Lessons.Where(x => x.CourseUid == courseUid || x.LessonUid == courseUid).Select(x => x.LessonUid).ToListAsync();
        db.LessonItems.RemoveRange(db.LessonItems.Where(x => made.Contains(x.LessonUid)));
        db.Translations.RemoveRange(db.Translations.Where(x => made.Contains(x.LessonUid)));
        db.Lessons.RemoveRange(db.Lessons.Where(x => x.CourseUid == courseUid));
        await db.SaveChangesAsync();
        db.Lessons.RemoveRange(db.Lessons.Where(x => x.LessonUid == courseUid));
        db.SyncStates.RemoveRange(db.SyncStates);
        return await db.SaveChangesAsync();
    });

    /// <summary>Reads again until the value is done, for up to 30 s (the app syncs in the background).</summary>
    public static async Task<T> Until<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        var end = DateTime.UtcNow.AddSeconds(30);
        T value;
        while (!done(value = await read()) && DateTime.UtcNow < end) await Task.Delay(250);
        return value;
    }

    /// <summary>The server's usage rows of <paramref name="userId"/>, oldest first.</summary>
    public Task<List<Zalrator.Domain.Entities.AiUsageLog>> UsageAsync(string userId)
        => ServerAsync(db => db.AiUsageLogs.Where(x => x.UserId == userId).OrderBy(x => x.CreatedAt).ToListAsync());

    /// <summary>What the stand-in would have mailed (it logs it).</summary>
    public List<string> Mails { get; } = [];

    /// <summary>The last code mailed to <paramref name="email"/>.</summary>
    public string CodeFor(string email)
    {
        lock (Mails)
            return System.Text.RegularExpressions.Regex.Match(Mails.Last(m => m.Contains(email)), @"code (\d{6})").Groups[1].Value;
    }

    private sealed class MailLog(List<string> mails) : ILoggerProvider, ILogger
    {
        public ILogger CreateLogger(string category) => this;
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel level) => true;
        public void Log<TState>(LogLevel level, EventId id, TState state, Exception ex, Func<TState, Exception, string> format)
        {
            var text = format(state, ex);
            if (text.StartsWith("Mail to"))
                lock (mails) mails.Add(text);
        }
        public void Dispose() { }
    }

    public async Task DisposeAsync()
    {
        Host?.Ui.Stop();
        await StopServerAsync();
    }
}

[CollectionDefinition("app")]
public sealed class AppCollection : ICollectionFixture<AppFixture>;
