// Stand-in for the app's own server (not in the repository): an ASP.NET Core minimal API bound to
// 127.0.0.1 with only the routes the app calls, storing in 002's RemoteDbContext on PostgreSQL.
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Zalrator.Data;
using Zalrator.Data.Remote;
using Zalrator.Identity;

namespace ZalratorApi;

public static class ApiHost
{
    /// <summary>Builds the server; <paramref name="configure"/> lets a test set its own port or database.</summary>
    public static WebApplication Build(string[] args, Action<WebApplicationBuilder> configure = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        // Its own file name: a program that hosts it in-process (the tests) has the app's appsettings.json.
        builder.Configuration.AddJsonFile("zalratorapi.json", optional: false).AddCommandLine(args);
        configure?.Invoke(builder);
        var cfg = builder.Configuration;

        builder.Services.AddDbContext<RemoteDbContext>(o => o
            .UseNpgsql(cfg.GetConnectionString("Remote"))
            .UseSnakeCaseNamingConvention());
        builder.Services.AddIdentityCore<AppUser>(o =>
            {
                o.Password.RequiredLength = 6;
                o.Password.RequireUppercase = false;
                o.Password.RequireNonAlphanumeric = false;
            })
            .AddRoles<AppRole>()
            .AddEntityFrameworkStores<RemoteDbContext>();
        builder.Services.AddSingleton<Tokens>();
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddScoped<Ctx>();
        builder.Services.AddScoped<SsoTicketRepository>();
        Metering.AddMetering(builder.Services, cfg);
        builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
        builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
            .Configure<Tokens>((o, tokens) =>
            {
                o.MapInboundClaims = false;
                o.TokenValidationParameters = tokens.Validation;
            });
        builder.Services.AddAuthorization();

        var app = builder.Build();
        using (var scope = app.Services.CreateScope())
            scope.ServiceProvider.GetRequiredService<RemoteDbContext>().Database.EnsureCreated();

        app.UseAuthentication();
        app.UseAuthorization();
        app.MapAccountRoutes();
        app.MapGoogleRoutes();
        app.MapChangesRoutes();
        app.MapLanguageRoutes();
        app.MapAnalyticsRoutes();
        app.MapCreditRoutes();
        app.MapMemberRoutes();
        app.MapAdminRoutes();
        app.MapFriendRoutes();
        app.MapShareRoutes();
        app.MapCloudRoutes();
        app.MapTtsRoutes();
        app.MapAudioRoutes();
        app.MapLessonRoutes();
        app.MapOverrideRoutes();
        app.MapYouTubeRoutes();
        app.MapLearningRoutes();
        app.MapReadingRoutes();
        app.MapPronunciationRoutes();
        app.MapYTPlayerRoutes();
        return app;
    }

    /// <summary>The body every failure carries; BaseApiClient shows its "error".</summary>
    public static IResult Error(string message, int status = StatusCodes.Status400BadRequest)
        => Results.Json(new { error = message }, statusCode: status);

    /// <summary>The envelope for replies that have their own success/message fields.</summary>
    public static IResult Envelope<T>(T data, string message = null)
        => Results.Json(new { success = true, message, data });
}
