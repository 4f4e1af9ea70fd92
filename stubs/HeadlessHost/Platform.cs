// Part of the headless host (stand-in for the app's Windows head): what a MAUI platform gives
// Essentials, which on plain net10.0 throws. Settings live in files under one data folder.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace HeadlessHost;

public static class Platform
{
    /// <summary>Installs every service below; their SetDefault/SetCurrent are internal, so by reflection.</summary>
    public static void Install(string dataDir, Screen screen, UiThread ui)
    {
        Set(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => !ui.IsDispatchRequired), (Action<Action>)(a => ui.Dispatch(a)));
        Directory.CreateDirectory(dataDir);
        Set(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(dataDir, "preferences.json")));
        // Unlike MAUI's SecureStorage, which keeps values in the platform's protected store, this
        // one writes them as plain JSON text.
        Set(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(dataDir, "securestorage.json")));
        Set(typeof(FileSystem), "SetCurrent", new Files(dataDir));
        Set(typeof(Connectivity), "SetCurrent", new Online());
        Set(typeof(DeviceInfo), "SetCurrent", new Device());
        Set(typeof(AppInfo), "SetCurrent", new App());
        Set(typeof(Clipboard), "SetDefault", new TextClipboard());
        Set(typeof(Launcher), "SetDefault", new PrintingLauncher(screen));
        Set(typeof(Browser), "SetDefault", new PrintingLauncher(screen));
        Set(typeof(FilePicker), "SetDefault", new AskingFilePicker(screen));
    }

    private static void Set(Type api, string method, params object[] impl)
        => api.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, impl);

    /// <summary>A string-keyed JSON file, written after every change.</summary>
    private class JsonFile(string path)
    {
        protected readonly ConcurrentDictionary<string, string> Values = File.Exists(path)
            ? new(JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)))
            : new();

        protected void Save()
        {
            lock (this)
                File.WriteAllText(path, JsonSerializer.Serialize(Values));
        }
    }

    private sealed class FilePreferences(string path) : JsonFile(path), IPreferences
    {
        private static string Key(string key, string sharedName) => string.IsNullOrEmpty(sharedName) ? key : $"{sharedName}/{key}";
        public bool ContainsKey(string key, string sharedName) => Values.ContainsKey(Key(key, sharedName));
        public void Remove(string key, string sharedName) { Values.TryRemove(Key(key, sharedName), out _); Save(); }
        public void Clear(string sharedName)
        {
            foreach (var k in Values.Keys.Where(k => string.IsNullOrEmpty(sharedName) ? !k.Contains('/') : k.StartsWith(sharedName + "/")))
                Values.TryRemove(k, out _);
            Save();
        }
        public void Set<T>(string key, T value, string sharedName)
        {
            if (value == null) Values.TryRemove(Key(key, sharedName), out _);
            else Values[Key(key, sharedName)] = JsonSerializer.Serialize(value);
            Save();
        }
        public T Get<T>(string key, T defaultValue, string sharedName)
            => Values.TryGetValue(Key(key, sharedName), out var json) ? JsonSerializer.Deserialize<T>(json) : defaultValue;
    }

    private sealed class FileSecureStorage(string path) : JsonFile(path), ISecureStorage
    {
        public Task<string> GetAsync(string key) => Task.FromResult(Values.TryGetValue(key, out var v) ? v : null);
        public Task SetAsync(string key, string value) { Values[key] = value; Save(); return Task.CompletedTask; }
        public bool Remove(string key) { var removed = Values.TryRemove(key, out _); Save(); return removed; }
        public void RemoveAll() { Values.Clear(); Save(); }
    }

    private sealed class Files(string dataDir) : IFileSystem
    {
        public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDir, "cache")).FullName;
        public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDir, "appdata")).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>
    /// Always reports Internet over Ethernet and never raises ConnectivityChanged, whatever the
    /// real network does.
    /// </summary>
    private sealed class Online : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    private sealed class Device : IDeviceInfo
    {
        public string Model => "headless";
        public string Manufacturer => "RenraVel";
        public string Name => Environment.MachineName;
        public string VersionString => Environment.OSVersion.VersionString;
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => DevicePlatform.Create("Linux");
        public DeviceIdiom Idiom => DeviceIdiom.Desktop;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    private sealed class App : IAppInfo
    {
        public string PackageName => "com.renravel.headless";
        public string Name => "RenraVel";
        public string VersionString => Version.ToString(3);
        public Version Version { get; } = typeof(Platform).Assembly.GetName().Version ?? new Version(1, 0, 0);
        public string BuildString => Version.Build.ToString();
        /// <summary>
        /// Does nothing here, whereas MAUI opens the app's system settings page.
        /// </summary>
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    private sealed class TextClipboard : IClipboard
    {
        private string _text;
        public Task SetTextAsync(string text) { _text = text; ClipboardContentChanged?.Invoke(this, EventArgs.Empty); return Task.CompletedTask; }
        public Task<string> GetTextAsync() => Task.FromResult(_text);
        public bool HasText => !string.IsNullOrEmpty(_text);
        public event EventHandler<EventArgs> ClipboardContentChanged;
    }

    /// <summary>Opening a link or a browser prints the URL; a person can open it by hand.</summary>
    private sealed class PrintingLauncher(Screen screen) : ILauncher, IBrowser
    {
        /// <summary>
        /// Every URI counts as openable, and opening only prints the target and reports success, so
        /// callers never see a failure.
        /// </summary>
        private Task<bool> Print(string what) { screen.Notice($"open: {what}"); return Task.FromResult(true); }
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) => Print(uri.ToString());
        public Task<bool> OpenAsync(OpenFileRequest request) => Print(request.File.FullPath);
        public Task<bool> TryOpenAsync(Uri uri) => Print(uri.ToString());
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Print(uri.ToString());
    }

    /// <summary>Picking a file asks for its path, answered with `answer PATH` (empty: cancel).</summary>
    private sealed class AskingFilePicker(Screen screen) : IFilePicker
    {
        public async Task<FileResult> PickAsync(PickOptions options)
        {
            var path = await screen.AskAsync($"pick a file{(options?.PickerTitle is { } t ? ": " + t : "")} (answer PATH)");
            // A blank answer gives null, as a cancelled picker does in MAUI; the path is not
            // checked to exist.
            return string.IsNullOrWhiteSpace(path) ? null : new FileResult(Path.GetFullPath(path.Trim()));
        }
        public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options)
        {
            var file = await PickAsync(options);
            // Only one path is asked for, so at most one file comes back.
            return file == null ? [] : [file];
        }
    }
}
