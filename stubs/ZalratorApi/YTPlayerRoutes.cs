// Part of the server stand-in: the web site's YouTube player page that the app's video pane opens
// ({Web:BaseUrl}yt_player.html, YTPlayerView); yt_player.html here is its plain stand-in.
namespace ZalratorApi;

public static class YTPlayerRoutes
{
    public static void MapYTPlayerRoutes(this WebApplication app)
    {
        app.MapGet("/yt_player.html", () => Results.Content(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "yt_player.html")), "text/html; charset=utf-8"));
    }
}
