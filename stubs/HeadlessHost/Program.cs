// The headless host: a stand-in for the app's real start, the Windows head (src/WinUI), which needs
// the Windows App SDK; MAUI has no Linux platform. It does the host's part only: platform services,
// one UI thread, MauiProgram.CreateMauiApp(), the window, and the page as text (see Screen).
//   dotnet run --project stubs/HeadlessHost [-- --data DIR]     (or RENRAVEL_DATA=DIR)
using HeadlessHost;

var data = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault()
    ?? Environment.GetEnvironmentVariable("RENRAVEL_DATA")
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".renravel-headless");

var host = Host.Start(RenraVel.MauiProgram.CreateMauiApp, Path.GetFullPath(data), Console.Out);
Console.WriteLine(host.Run("show"));
for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
    Console.WriteLine(host.Run(line));
