// Part of the headless host (stand-in for the app's Windows head): starts a MAUI app the way a
// platform would, on one UI thread, and lets a person or a test drive it by typed commands.
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;

namespace HeadlessHost;

public sealed class Host
{
    public UiThread Ui { get; } = new();
    public Screen Screen { get; }
    public MauiApp App { get; private set; }

    private Host(TextWriter output) => Screen = new Screen(output);

    /// <summary>Installs the platform services, then builds the app and its window on a new UI thread.</summary>
    public static Host Start(Func<MauiApp> createApp, string dataDir, TextWriter output)
    {
        var host = new Host(output);
        Platform.Install(dataDir, host.Screen, host.Ui);
        DispatcherProvider.SetCurrent(host.Ui);
        var started = new TaskCompletionSource();
        var thread = new Thread(() => host.Ui.Run(async () =>
        {
            try
            {
                host.App = createApp();
                var app = (Microsoft.Maui.IApplication)host.App.Services.GetService(typeof(Microsoft.Maui.IApplication));
                var window = (Microsoft.Maui.Controls.Window)app.CreateWindow(null);
                // Pages that routes and templates name are created from the app's services, found
                // through the window's handler context, as on a platform.
                window.Handler = new ContextHandler(new Microsoft.Maui.MauiContext(host.App.Services));
                host.Screen.Attach(window);
                started.SetResult();
            }
            catch (Exception e) { started.SetException(e); }
            await Task.CompletedTask;
        })) { IsBackground = true, Name = "UI" };
        thread.Start();
        started.Task.GetAwaiter().GetResult();
        host.Settle();
        return host;
    }

    /// <summary>Waits until the app stops working on the UI thread (navigation, loading).</summary>
    public void Settle() => Ui.WaitIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(30));

    /// <summary>Runs one command and returns what the person sees after it.</summary>
    public string Run(string line)
    {
        string said;
        try { said = Ui.Invoke(() => Screen.ExecuteAsync(line)); }
        catch (Exception e) { said = "error: " + (e.InnerException ?? e).Message; }
        Settle();
        if (said != null) return said;
        return Ui.Invoke(() => Task.FromResult(Screen.Render()));
    }

    /// <summary>A window handler with no platform view: it only carries the app's MauiContext.</summary>
    private sealed class ContextHandler(Microsoft.Maui.IMauiContext context) : Microsoft.Maui.IElementHandler
    {
        public Microsoft.Maui.IMauiContext MauiContext { get; private set; } = context;
        public object PlatformView => null;
        public Microsoft.Maui.IElement VirtualView { get; private set; }
        public void SetMauiContext(Microsoft.Maui.IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(Microsoft.Maui.IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() => VirtualView = null;
    }
}
