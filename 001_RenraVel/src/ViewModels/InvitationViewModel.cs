/*
 * Asks the auth API for an SSO ticket and builds a web login address that returns to the
 * invitation page. It then shows the web view and records an analytics event. A failed call or
 * missing data returns silently, leaving the URL and visibility unchanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Services.Api;
using RenraVel.Helpers;
using Zalrator.Contracts.Shared;
using RenraVel.Infrastructure;

namespace RenraVel.ViewModels;

public partial class InvitationViewModel : ObservableObject
{
    readonly IAnalyticsService _analytics;
    readonly AuthApiClient _authApi;

    [ObservableProperty]
    bool? isWebVisible;

    [ObservableProperty]
    string _invitationWebUrl;

    public InvitationViewModel(IAnalyticsService analytics, AuthApiClient authApi)
    {
        _analytics = analytics;
        _authApi = authApi;
    }

    [RelayCommand]
    public async Task OpenInvitationInWebAsync()
    {
        // 1. 呼叫 Web 端產生 Ticket
        ServiceResult<SsoTicketDto> result = await _authApi.CreateSsoTicketAsync();
        if (!result.Success || result.Data == null)
        {
            return;
        }

        var ticket = result.Data.Ticket;

        // 2. 轉到 Web 的 SsoLogin
        var sb = AppSettings.WebBaseUrl+$"Account/SsoLogin?ticket={Uri.EscapeDataString(ticket)}&returnUrl=%2FInvitation";

        InvitationWebUrl = sb.ToString();
        IsWebVisible = true;

        // Analytics
        _analytics.TrackInvitationOpen();
    }
}
