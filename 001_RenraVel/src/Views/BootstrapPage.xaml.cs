/*
 * Runs the bound view model's startup work once, when the page first appears. If the device is
 * online, it then offers a self-update before going to the route that startup returned. The update
 * flow checks for a new version, asks whether to download it, then asks whether to restart and
 * apply it. Declining either prompt keeps the current version running. Errors during the update
 * check are caught, so navigation still happens.
 */
using RenraVel.Models;
using RenraVel.Services.Api;
using RenraVel.Services.Sync;
using RenraVel.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Velopack;

namespace RenraVel.Views;

public partial class BootstrapPage : ContentPage
{
    private bool _done;
    const string UpdateUrl = "https://app.example/Download/updates/windows/";
    private bool _checked;

    public BootstrapPage(BootstrapViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // OnAppearing can fire again when the page is shown again, so this flag limits startup to
        // the first appearance.
        if (_done) return;
        _done = true;

        var vm = (BootstrapViewModel)BindingContext;

        // The returned route may be null or blank, in which case the page stays where it is.
        var route = await vm.InitializeAsync();

        if (_checked) return;
        _checked = true;

        try
        {
            if (NetworkService.IsOnline)
            {
                await CheckUpdatesRecommendedAsync();
            }
        }
        catch (Exception)
        {
        }
        // 更新檢查結束後才導航
        if (!string.IsNullOrWhiteSpace(route))
            await Shell.Current.GoToAsync(route);
    }

    private async Task<string> DecideRouteAsync()
    {
        var session = UserSession.Instance;

        // 有 refresh token：嘗試 refresh
        if (!string.IsNullOrEmpty(session.RefreshToken))
        {
            var api = App._serviceProvider.GetRequiredService<AuthApiClient>();

            var refreshed = await api.RefreshAsync(session.RefreshToken, CancellationToken.None);
            if (refreshed.Success && refreshed.Data is not null)
                return "//mylibrary";  // refresh 成功：直接進 MyLibrary
        }

        return "//login";
    }

    private async Task CheckUpdatesRecommendedAsync()
    {
        try
        {
            var um = new UpdateManager(UpdateUrl);

            var info = await um.CheckForUpdatesAsync();
            // A null result means no newer version is available.
            if (info is null) return;

            var yes = await Shell.Current.DisplayAlertAsync(
                "更新可用",
                "偵測到新版本，是否下載更新？",
                "下載",
                "稍後");

            if (!yes) return;

            await um.DownloadUpdatesAsync(info);

            var restart = await Shell.Current.DisplayAlertAsync(
                "更新就緒",
                "更新已下載完成，是否立即重啟套用？",
                "立即重啟",
                "稍後");

            if (!restart) return;

            // Applies the downloaded update and restarts the app, so the navigation below is not
            // reached.
            um.ApplyUpdatesAndRestart(info);
        }
        catch
        {
        }
    }
}
